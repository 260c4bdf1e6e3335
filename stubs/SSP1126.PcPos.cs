// Stand-in for the SSP1126.PcPos library (FANAR PC-POS), which no registry serves: only the members Pos.cs calls.
using System;
using PcPosStubs;
using SSP1126.PcPos.Infrastructure;

namespace SSP1126.PcPos.Infrastructure
{
    public enum ResponseLanguage { English }
    public enum AsyncType { AsyncConnect }
}

namespace SSP1126.PcPos.BaseClasses
{
    public class PosResult
    {
        public string ResponseDescription;
    }

    public class PcPosFactory
    {
        string ip, com;
        public event Action<PosResult> PosResultReceived;

        public void SetLan(string ip) { this.ip = ip; com = null; }
        public void SetCom(string com) { this.com = com; }
        public void Initialization(ResponseLanguage language, int timeout, AsyncType asyncType) { }
        public void ConnectionTest() { Send("CONNECTIONTEST"); }

        public void PcStarterPurchase(string amount, string a, string b, string c, string d, string e, string f, int g, object h, int i)
        {
            Send("PURCHASE " + amount);
        }

        void Send(string request)
        {
            PosResult result = new PosResult();
            try { result.ResponseDescription = Terminal.Exchange(ip, com, request); }
            catch (Exception e) { result.ResponseDescription = e.Message; }
            PosResultReceived(result);
        }
    }
}
