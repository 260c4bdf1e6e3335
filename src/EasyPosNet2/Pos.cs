/*
 * Sends a payment or connection-test request to a card terminal and reports one result string
 * through the ResultReceived event. Callers set the connection fields (ConType, IP, Com) and
 * DeviceID, subscribe to ResultReceived, then call PosSend. PosSend checks the connection
 * settings, starts a 60-second timeout and hands off to the PcPosFactory path for device 1 or the
 * PCPos path for device 2. Library callbacks, validation errors and the timeout all pass through
 * SendResult, which stops the timer and raises the event.
 */
using System;
using System.Threading;
using System.IO.Ports;
using System.Windows.Forms;
using SSP1126.PcPos.BaseClasses;
using SSP1126.PcPos.Infrastructure;
using PosInterface;

namespace EasyPosNet2
{
    public class PSP
    {
        public int ID;
        public string Name;
        public string Link;
        public int DeviceID;
        public PSP(int id, string name, string link, int deviceID)
        {
            ID = id;
            Name = name;
            Link = link;
            DeviceID = deviceID;
        }
    }
    public class PosDevice
    {
        public int ID;
        public string Name;

        public PosDevice(int id, string name)
        {
            ID = id;
            Name = name;
        }
    }
    /// <summary>
    /// Implements ITransactionDoneHandler so that PCPos can call back into this object with
    /// results, inquiry requests and title requests.
    /// </summary>
    public class Pos : ITransactionDoneHandler
    {
        public int ID;
        public string Name;
        public int PSPID;
        public int DeviceID;
        public int BankID;
        public string Terminal;
        public string IP;
        public string Com;
        public int ConType;
        public int MethodID;
        public string OutputFile;
        /// <summary>
        /// This is a Windows Forms timer, so Tick is only raised while a message loop is running on
        /// the thread that created it.
        /// </summary>
        System.Windows.Forms.Timer timeoutTimer;
        public delegate void ResultReceivedHandler(string res);
        public event ResultReceivedHandler ResultReceived;
        PcPosFactory posFactory;
        PCPos pcPos;
        
        /// <summary>
        /// The IDs in this table match the DeviceID cases that PosSend switches on.
        /// </summary>
        public static PosDevice[] PosDeviceList = new PosDevice[]
        {
            new PosDevice(1, "FANAR"),
            new PosDevice(2, "AZKI / REZA KALA")
        };

        /// <summary>
        /// An interval of 60000 ms gives a 60-second timeout. The factory result subscription and
        /// the PCPos listener on 17000 are set up here, before any request is made.
        /// </summary>
        public Pos()
        {
            timeoutTimer = new System.Windows.Forms.Timer();
            timeoutTimer.Interval = 60000;
            timeoutTimer.Tick += new EventHandler(timeoutTimer_Tick);


            posFactory = new PcPosFactory();
            posFactory.PosResultReceived += posFactory_PosResultReceived;


            pcPos = new PCPos(17000);
            pcPos.ListenPos(this);
        }

        /// <summary>
        /// Stopping the timer first keeps a later Tick from sending a second "Time is out!" after a
        /// real result. A null or empty message is passed on as "". Nothing is raised if there are
        /// no subscribers.
        /// </summary>
        void SendResult(string msg)
        {
            timeoutTimer.Stop();
            if (ResultReceived != null)
            {
                if (string.IsNullOrEmpty(msg))
                    ResultReceived("");
                else
                    ResultReceived(msg);
            }
        }

        void timeoutTimer_Tick(object sender, EventArgs e)
        {
            SendResult("Time is out!");
        }

        /// <summary>
        /// Validation failures return before the timer starts. For example, ConType 2 with a Com
        /// value set but no serial ports on the machine reports "Serial Port not installed!". If
        /// DeviceID is neither 1 nor 2, the timer still starts but no request is sent, so the only
        /// result is the timeout message.
        /// </summary>
        public void PosSend(double price)
        {
            if (ConType == 1 && string.IsNullOrEmpty(IP))//lan
            {
                SendResult("IP is empty!");
                return;
            }

            if (ConType == 2)//com
            {
                if (string.IsNullOrEmpty(Com))
                {
                    SendResult("Com is empty!");
                    return;
                }

                if (SerialPort.GetPortNames().Length == 0)
                {
                    SendResult("Serial Port not installed!");
                    return;
                }
            }

            timeoutTimer.Start();
            
            switch (DeviceID)
            {
                case 1://FANAR
                    posRequestFanar(price);
                    break;
                case 2://AZKI
                    posRequestPosInterface(price);
                    break;
                default:
                    break;
            }    
        }

        /// <summary>
        /// A negative price runs a connection test instead of a purchase. A purchase amount is
        /// formatted with "0", so 1500.6 is sent as "1501". The call runs on a separate thread, and
        /// its result comes back through posFactory_PosResultReceived.
        /// </summary>
        void posRequestFanar(double price)
        {
            if (ConType == 1)
                posFactory.SetLan(IP);
            else if (ConType == 2)
                posFactory.SetCom(Com);

            posFactory.Initialization(ResponseLanguage.English, 3, AsyncType.AsyncConnect);

            new Thread(delegate()
            {
                if (price < 0)
                    posFactory.ConnectionTest();
                else
                    posFactory.PcStarterPurchase(price.ToString("0"), "", "", "", "", "", "", -1, null, -1);
            }).Start();
        }

        void posFactory_PosResultReceived(PosResult result)
        {
            SendResult(result.ResponseDescription);
        }

        /// <summary>
        /// A new PCPos replaces the field on every call. The serial link uses 115200 baud. Unlike
        /// the other path, the amount is sent with plain ToString, so 1500.5 stays "1500.5".
        /// </summary>
        void posRequestPosInterface(double price)
        {
            pcPos = new PCPos(17000);
            pcPos.ListenPos(this);

            if (ConType == 1)
                pcPos.InitLAN(IP);
            else if (ConType == 2)
                pcPos.InitSerial(Com, 115200);

            pcPos.DoASyncPayment(price.ToString(), "", "", DateTime.Now, this);
        }

        public void OnTransactionDone(TransactionResult result)
        {
            SendResult(result.ToString());
        }
        public void OnFinish(string message)
        {
            SendResult(message);
        }

        /// <summary>
        /// Re-initialises LAN to the requesting address and starts a payment, passing data where
        /// the amount normally goes.
        /// </summary>
        public void OnPosInquiryRequest(string data, string ip)
        {
            pcPos.InitLAN(ip);
            pcPos.DoASyncPayment(data, "", "", DateTime.Now, this);
        }

        public PosInquiryTitleResponseModel OnTitleRequest()
        {
            PosInquiryTitleResponseModel model = new PosInquiryTitleResponseModel();
            model.Title = "WaterBill";
            model.MinimumCharacter = 3;
            model.MaximumCharacter = 6;
            return model;
        }
    }
}
