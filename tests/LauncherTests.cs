using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests
{
    public class LauncherTests : IDisposable
    {
        const string SerialPort = "/tmp/ttyPOS9";
        static readonly string ResultFile = Path.Combine(Path.GetTempPath(), "out.txt");
        Process terminal;

        // Starts the terminal stand-in in a session of its own, so that it stops with its socat processes.
        public LauncherTests()
        {
            // Deleting the device file first means the loop below ends only once the new script
            // has created it, not because an older run left it behind.
            File.Delete(SerialPort);
            terminal = Process.Start(new ProcessStartInfo("setsid", "bash ../../../../stubs/terminal.sh " + SerialPort) { UseShellExecute = false });
            // Waits for both transports with no time limit, so a script that never comes up blocks
            // the test.
            while (!File.Exists(SerialPort) || !Listening())
                Thread.Sleep(100);
        }

        // Whether the stand-in takes connections on its LAN port.
        static bool Listening()
        {
            try
            {
                // Any SocketException, such as a refused connection, counts as not listening.
                new TcpClient("127.0.0.1", 8888).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // Because setsid made the script a group leader, its pid is also its group id, and "--
            // -pid" signals the whole group, socat children included.
            Process.Start(new ProcessStartInfo("kill", "-- -" + terminal.Id) { UseShellExecute = false }).WaitForExit();
            // Waiting until port 8888 refuses connections keeps the next constructor from
            // mistaking the old listener for the new one.
            while (Listening())
                Thread.Sleep(100);
        }

        // Starts the Launcher as a point-of-sale program does, with the result file as its last argument,
        // and keeps its standard input open.
        static Process Start(string args)
        {
            // Deleting the result file keeps an earlier test's result from passing this one. If
            // the launcher writes nothing, ReadAllText throws and the test fails.
            File.Delete(ResultFile);
            return Process.Start(new ProcessStartInfo("mono", "Launcher.exe " + args + " " + ResultFile)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
        }

        static string Result(Process launcher)
        {
            // After 90 seconds the launcher is killed, and the file is read either way.
            if (!launcher.WaitForExit(90000))
                launcher.Kill();
            return File.ReadAllText(ResultFile).Trim();
        }

        [Fact]
        public void FanarPurchaseOverLan()
        {
            Assert.Equal("PURCHASE 1000 OK", Result(Start("1 1 9 1 127.0.0.9 9 1000")));
        }

        [Fact]
        public void FanarConnectionTest()
        {
            // With -1 as the last argument, the expected answer is the connection test echoed with
            // " OK" rather than a purchase.
            Assert.Equal("CONNECTIONTEST OK", Result(Start("1 1 9 1 127.0.0.1 9 -1")));
        }

        [Fact]
        public void AzkiPurchaseOverLan()
        {
            Assert.Equal("PURCHASE 2000 OK", Result(Start("1 2 9 1 127.0.0.1 9 2000")));
        }

        [Fact]
        public void PurchaseOverSerialPort()
        {
            // The sixth argument is now the device path, and the two runs share one terminal one
            // after the other.
            Assert.Equal("PURCHASE 1000 OK", Result(Start("1 1 9 2 9 " + SerialPort + " 1000")));
            Assert.Equal("PURCHASE 2000 OK", Result(Start("1 2 9 2 9 " + SerialPort + " 2000")));
        }

        [Fact]
        public void BillInquiryFromTerminal()
        {
            Process launcher = Start("1 3 9 1 127.0.0.1 9 1000");
            string title = null;
            // Retries every 200 ms until the launcher accepts on 17000. If the launcher exits
            // first, title stays null and the assert fails.
            while (title == null && !launcher.HasExited)
            {
                try
                {
                    using (TcpClient terminal = new TcpClient("127.0.0.1", 17000))
                    {
                        // Reads the title line before writing the inquiry data, the same order as
                        // ServeInquiry. "WaterBill 3 6" is Title, MinimumCharacter and
                        // MaximumCharacter joined by spaces.
                        title = new StreamReader(terminal.GetStream()).ReadLine();
                        StreamWriter writer = new StreamWriter(terminal.GetStream());
                        writer.WriteLine("12345");
                        writer.Flush();
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
            Assert.Equal("WaterBill 3 6", title);
            // The inquiry data 12345 replaces the 1000 given in the arguments as the purchase
            // amount.
            Assert.Equal("PURCHASE 12345 OK", Result(launcher));
        }

        [Fact]
        public void TimeOutWhenNothingAnswers()
        {
            // Same arguments as the inquiry test, but nothing connects to 17000, so the launcher's
            // own timeout writes the result within Result's 90 seconds.
            Assert.Equal("Time is out!", Result(Start("1 3 9 1 127.0.0.1 9 1000")));
        }

        [Fact]
        public void BadInput()
        {
            // ReadToEnd returns only once the launcher closes its output. The result file is not
            // checked here.
            Assert.Contains("Usage Error!", Start("1 1 9 1 127.0.0.1 9").StandardOutput.ReadToEnd());
            Assert.Contains("Usage Error!", Start("1 x 9 1 127.0.0.1 9 1000").StandardOutput.ReadToEnd());
            // The quoted empty string reaches the launcher as an empty argument in the IP or com
            // position.
            Assert.Equal("IP is empty!", Result(Start("1 1 9 1 \"\" 9 1000")));
            Assert.Equal("Com is empty!", Result(Start("1 1 9 2 9 \"\" 1000")));
        }
    }
}
