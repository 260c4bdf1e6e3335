/*
 * Command-line entry point that takes eight arguments, configures a Pos from them, starts one
 * payment and writes the first result to the output file before exiting. Application.Run keeps a
 * message loop alive so the timeout timer and callbacks can fire.
 */
using System;
using System.IO;
using System.Threading;
using EasyPosNet2;

namespace Launcher
{
    internal class PaymentLauncher
    {
        static Pos pos;
        static void Main(string[] args)
        {
            double amount = 0;
            // Any argument count other than eight prints a usage message and exits with code 0,
            // the same code as a normal finish.
            if (args == null || args.Length != 8)
            {
                Console.WriteLine("Usage Error!");
                Thread.Sleep(100);
                Environment.Exit(0);
            }

            try
            {
                pos = new Pos();
                pos.MethodID = 1;
                pos.PSPID = int.Parse(args[0]);
                pos.DeviceID = int.Parse(args[1]);
                pos.Terminal = args[2];
                pos.ConType = int.Parse(args[3]); //1 = lan, 2 = com
                pos.IP = args[4];
                pos.Com = args[5];
                pos.OutputFile = args[7];

                // Any parse failure here, whether an int field or the amount, lands in the catch
                // and exits.
                amount = double.Parse(args[6]);
            }
            catch
            {
                Console.WriteLine("Usage Error!");
                Thread.Sleep(100);
                Environment.Exit(0);
            }

            pos.ResultReceived += pos_ResultReceived;
            pos.PosSend(amount);
            
            // Runs a message loop with no form. The process ends only through Environment.Exit in
            // WriteResult.
            System.Windows.Forms.Application.Run();
        }

        /// <summary>
        /// Overwrites the output file with the result and exits. Because of this, only the first
        /// result is ever recorded.
        /// </summary>
        static void WriteResult(string result)
        {
            StreamWriter writer = new StreamWriter(pos.OutputFile);
            writer.WriteLine(result);
            writer.Close();
            Thread.Sleep(100);
            Environment.Exit(0);
        }

        static void pos_ResultReceived(string res)
        {
            WriteResult(res);
        }
    }
}
