/*
 * Owns one AtosBCClass bound to a port. The constructor starts a background thread that calls
 * ListenService, then sleeps a second, until ServiceStop clears Running. The other methods query
 * that same object or send sales through it, most of them inside a lock on it. GetLastTransaction
 * asks the terminal and then polls until an answer arrives. GetTerminalInfo combines connection
 * and transaction state into one status record.
 */
using System;
using CTEPDotNetLib;

namespace WWService.Banksys
{
    public class PortListenerClass
    {
        System.Threading.Thread Listener;
        int _Port;
        AtosBCClass Banksys;
        /// <summary>
        /// True from construction until ServiceStop; the thread's loop checks it before each pass.
        /// </summary>
        bool Running;

        public int Port
        {
            get { return _Port; }
        }

        public string Description { get; internal set; }

        public PortListenerClass(int pPort, string pDescription)
        {
            Description = pDescription;
            _Port = pPort;

            Running = true;
            // Created before the thread starts, so Process always finds it.
            Banksys = new AtosBCClass(Port);
            // In the background, so a listener still waiting for its terminal does not keep the
            // process alive after the service stops.
            Listener = new System.Threading.Thread(Process) { IsBackground = true };
            Listener.Start();
        }

        public string GetTerminalIdentifier()
        {
            lock (Banksys)
                return Banksys.Terminal?.identifier();
        }

        public bool TerminalWaitingTransaction()
        {
            if (Banksys == null)
                return false;

            lock (Banksys)
                return Banksys.GetActualTransaction() == null ? true : false;
        }

        public bool TerminalConnected()
        {
            if (Banksys == null)
                return false;

            // Needs both the service status Connected and the terminal's own connected flag.
            return Banksys.ServiceStatus == ServiceStatusEnum.Connected && Banksys.TerminalConnected;
        }

        public void SendTransactionToTerminal(TransacClass pTransaction)
        {
            lock (Banksys)
            {
                Banksys.SendSaleTransaction(pTransaction);
            }
        }

        public TransacClass GetActualTransaction()
        {
            return Banksys.GetActualTransaction();
        }

        public TransacClass GetLastTransaction()
        {
            // This only sends the request; the answer appears later in Banksys.LastTransaction.
            Banksys.GetLastTransaction();

            var t = new System.Diagnostics.Stopwatch();
            t.Start();

            // Polls every 250 ms, up to 240 times in the 60 seconds.
            while (Banksys.LastTransaction == null && t.Elapsed.TotalSeconds < 60)
                System.Threading.Thread.Sleep(250);

            if (Banksys.LastTransaction == null)
                throw new Exception("Time out to get last transaction on the terminal " + GetTerminalIdentifier());

            // Returns a new TransacClass built from the terminal's last transaction.
            return new TransacClass(Banksys.LastTransaction);
        }

        public string GetStatus()
        {
            lock (Banksys)
                return Banksys.ServiceStatusLib;
        }

        public void ServiceStop()
        {
            Banksys.ServiceStop();
            // The thread leaves its loop on its next check and calls ServiceStop once more.
            Running = false;
        }

        void Process()
        {
            while (Running)
            {
                Banksys.ListenService();

                System.Threading.Thread.Sleep(1000);
            }

            Banksys.ServiceStop();
        }

        public WWTransac.TerminalInfoClass GetTerminalInfo()
        {
            var TI = new WWTransac.TerminalInfoClass();

            TI.Port = Port;
            TI.Description = Description;

            // Without a connection the record shows "Port Listened" and an empty terminal.
            if (TerminalConnected())
            {
                TI.Terminal = GetTerminalIdentifier();

                TransacClass transac = Banksys.GetActualTransaction();

                // An idle terminal is shown as "Wait Transaction" with no info.
                if (transac == null)
                {
                    TI.State = "Wait Transaction";
                    TI.Info = "";
                }
                else
                {
                    TI.State = transac.GetStatus().ToString();
                    TI.Info = transac.Message;
                }
            }
            else
            {
                TI.Terminal = "";
                TI.State = "Port Listened";
                TI.Info = "";
            }

            return TI;

        }
    }
}
