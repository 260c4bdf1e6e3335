// Stand-in for the PosInterface library (AZKI PC-POS), which no registry serves: only the members Pos.cs calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PcPosStubs;

namespace PosInterface
{
    public interface ITransactionDoneHandler
    {
        void OnTransactionDone(TransactionResult result);
        void OnFinish(string message);
        void OnPosInquiryRequest(string data, string ip);
        PosInquiryTitleResponseModel OnTitleRequest();
    }

    public class TransactionResult
    {
        string answer;
        public TransactionResult(string answer) { this.answer = answer; }
        public override string ToString() { return answer; }
    }

    public class PosInquiryTitleResponseModel
    {
        public string Title;
        public int MinimumCharacter;
        public int MaximumCharacter;
    }

    public class PCPos
    {
        // one listener per port, handing on to the latest handler
        static readonly Dictionary<int, ITransactionDoneHandler> handlers = new Dictionary<int, ITransactionDoneHandler>();
        int port;
        string ip, com;

        public PCPos(int port) { this.port = port; }
        public void InitLAN(string ip) { this.ip = ip; com = null; }
        public void InitSerial(string com, int baudRate) { this.com = com; }

        public void ListenPos(ITransactionDoneHandler handler)
        {
            lock (handlers)
            {
                bool listening = handlers.ContainsKey(port);
                handlers[port] = handler;
                if (listening)
                    return;
            }
            TcpListener listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            new Thread(delegate()
            {
                while (true)
                    ServeInquiry(listener.AcceptTcpClient());
            }) { IsBackground = true }.Start();
        }

        void ServeInquiry(TcpClient client)
        {
            ITransactionDoneHandler handler;
            lock (handlers)
                handler = handlers[port];
            using (client)
            {
                StreamReader reader = new StreamReader(client.GetStream());
                StreamWriter writer = new StreamWriter(client.GetStream());
                PosInquiryTitleResponseModel title = handler.OnTitleRequest();
                writer.WriteLine(title.Title + " " + title.MinimumCharacter + " " + title.MaximumCharacter);
                writer.Flush();
                string data = reader.ReadLine();
                handler.OnPosInquiryRequest(data, ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString());
            }
        }

        public void DoASyncPayment(string amount, string a, string b, DateTime time, ITransactionDoneHandler handler)
        {
            new Thread(delegate()
            {
                string answer;
                try { answer = Terminal.Exchange(ip, com, "PURCHASE " + amount); }
                catch (Exception e) { handler.OnFinish(e.Message); return; }
                handler.OnTransactionDone(new TransactionResult(answer));
            }).Start();
        }
    }
}
