/*
 * Drives one payment terminal that connects back to a listening service on a given port, and sends
 * it one sale at a time. The constructor builds the service with this object as both its listener
 * and its notifications listener. ListenService or ServiceStart then starts the service and polls
 * until the OnTerminalConnect callback sets TerminalConnected and stores the terminal.
 * ActualTransac works as the single busy flag: while it holds a sale, no new sale is sent, and
 * OnSaleResult, VerifyLastTransaction or a failed send clear it. TimePassLastTransaction keeps
 * sales at least ten seconds apart and, on reconnection, decides whether resetTransaction is
 * called before the last-transaction status is checked.
 */
using CTEPDotNetLib;
using CTEPDotNetLib.Transactions.Retail;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;

// AtosBCClass
namespace WWService
{
    class AtosBCClass : IServiceListener, IServiceNotificationsListener
    {
        /// <summary>
        /// Created once in the constructor; startService and stopService reuse it on every start
        /// and stop.
        /// </summary>
        private Service service;
        private int ListenPort;
        /// <summary>
        /// The sale currently on the terminal, or null when the terminal is free.
        /// </summary>
        private TransacClass ActualTransac;
        /// <summary>
        /// Reset to null by GetLastTransaction and filled by OnLastTransactionStatusResult when the
        /// terminal answers, so null means no answer has arrived yet.
        /// </summary>
        internal LastTransactionResult LastTransaction = null;
        internal ServiceStatusEnum ServiceStatus;
        public String DllVersion
        {
            get { return CTEPDotNetLib.Version.getLibraryVersion(); }
        }
        public Boolean TerminalConnected { get; private set; }

        private Boolean IsConnected
        {
            get { return TerminalConnected; }
        }
        public int Port
		{
            get { return ListenPort; }
        }
        public String ServiceStatusLib
        {
            get { return ServiceStatus.ToString(); }
        }
        /// <summary>
        /// Last byte of the next sale action identifier; the byte cast in
        /// getNextSaleSystemActionIdentifier wraps it from 255 back to 0.
        /// </summary>
        private byte saleSystemActionIdentifierNextLastByte=0;
        /// <summary>
        /// Set by OnTerminalConnect and cleared by OnTerminalDisconnect; ListenService only starts
        /// the service while it is null.
        /// </summary>
        private Terminal oTerminal=null;
        public Terminal Terminal
        {
            get { return oTerminal; }
        }
        /// <summary>
        /// Created stopped and first started by a Restart, which OnTerminalConnect does when no
        /// sale is pending. It is restarted after each sale is sent or answered, and read for the
        /// ten-second gap between sales and for the 100-second reset threshold on reconnection.
        /// </summary>
        Stopwatch TimePassLastTransaction;
        String cGetMerchantRef = "";
        List<byte> _DiscretionaryData = new List<byte>();


        public AtosBCClass(int pPort)
        {
            TerminalConnected = false;
            ServiceStatus = ServiceStatusEnum.Initialize;
            ListenPort = pPort;
            service = new Service(ListenPort, this, this);
            // Certification mode is switched on only when certification.txt exists in the shared
            // public documents folder; it then also sets the currency code and the card
            // recognition and trailing request timeouts.
            if (System.IO.File.Exists(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "certification.txt")))
            {
                service.enableCertificationMode(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "selfcertification.txt");
                service.setCurrencyCode("EUR");
                service.setCardRecognitionTimeout(45);
                service.setCardInfoTrailingRequestTimeout(20);
                Log("CertificationMode " + pPort + " DLL Version " + DllVersion);
            }
            TimePassLastTransaction = new Stopwatch();
        }

        public TransacClass GetActualTransaction()
        {
            return ActualTransac;
        }

        /// <summary>
        /// Asks the terminal for its last transaction status and returns without the answer, which
        /// lands in LastTransaction through OnLastTransactionStatusResult, so callers poll that
        /// field.
        /// </summary>
        public void GetLastTransaction()
        {
            LastTransaction = null;
            LastTransactionStatusTransaction.send(Terminal, OnLastTransactionStatusResult);
        }

        /// <summary>
        /// Does nothing while a terminal object is held, so a repeated call does not restart the
        /// service over a live connection.
        /// </summary>
        public void ListenService()
        {
            if(oTerminal==null)
            {
                ServiceStatus = ServiceStatusEnum.Listen;
                ServiceStart();
            }
        }

        /// <summary>
        /// Blocks the caller for up to three rounds, each starting the service and waiting up to 90
        /// seconds in 100 ms sleeps for OnTerminalConnect to set the connected flag. With no
        /// terminal it takes about 270 seconds and then returns false. If already connected, it
        /// returns true at once.
        /// </summary>
        public Boolean ServiceStart()
        {
            int nAttempt = 0;
            while (nAttempt < 3 & !IsConnected)
            {
                service.startService();
                ServiceStatus = ServiceStatusEnum.Listen;
                Stopwatch timePass = new Stopwatch();
                timePass.Start();
                while ( !IsConnected && timePass.Elapsed.TotalSeconds <= 90)
                {
                    Thread.Sleep(100);
                }
                if (IsConnected)
                {
                    ServiceStatus = ServiceStatusEnum.Connected;
                    Log("Terminal " + Terminal.identifier() + " is connected\nModel :  " + Terminal.model().ToString() + "\nSerial : " + Terminal.serialNumber().ToString() +
                        "\nSoft Version : " + Terminal.softwareVersion().ToString() + "\nEMVKernel Version : " + Terminal.EMVKernelVersion().ToString());
                }   
                else
                {
                    ServiceStatus = ServiceStatusEnum.Disconnected;
                    LogWarning("timeout to connect terminal on the port : " + Port + "(try : " + nAttempt + ")");
                    nAttempt=nAttempt+1;
                }
            }
            return  IsConnected;
        }

        public void ServiceStop()
        {
            service.stopService();
            ServiceStatus = ServiceStatusEnum.Stopped;
        }

        public void OnServiceError()
        {
            ServiceStatus = ServiceStatusEnum.OnError;
            LogError("Service port " + Port + " On Error");
        }

        public void OnServiceStart()
        {
            Log("Listen Service on the port  " + Port + " as been started ");
        }

        /// <summary>
        /// Unlike OnTerminalDisconnect, this leaves oTerminal and ActualTransac untouched and only
        /// clears the connected flag.
        /// </summary>
        public void OnServiceStop()
        {
            ServiceStatus = ServiceStatusEnum.Stopped;
            Log("Listen Service on the port  " + Port + " as been stopped ");
            TerminalConnected = false;
        }

        private string GetMerchantRef()
        {
            return cGetMerchantRef;
        }

        /// <summary>
        /// Notifications are enabled before the terminal is stored. If a sale was in flight when
        /// the link dropped, the sale is marked as reconnected and its outcome is recovered by
        /// asking for the terminal's last transaction status, which VerifyLastTransaction answers.
        /// </summary>
        public void OnTerminalConnect(Terminal terminal)
        {
            terminal.enableNotifications(true);
            oTerminal = terminal;
            Log("Terminal Connected");
            TerminalConnected = true;

            if (ActualTransac != null)
            {
                ActualTransac.SetStatus(TransacStatus.TerminalReconnected);
              // Example: for a sale sent 120 seconds ago, 120 > 100, so the terminal transaction
              // is reset before the status query; at 60 seconds it is not. The division is
              // integer, so 100.9 seconds counts as 100 and gives no reset.
              if (TimePassLastTransaction.ElapsedMilliseconds/1000>100) terminal.resetTransaction();
                LastTransactionStatusTransaction.send(Terminal, VerifyLastTransaction);
              
             }
            else
            {
                // With no sale pending, restarting here makes the next SendSaleTransaction wait
                // ten seconds from this connection.
                TimePassLastTransaction.Restart();
            }

        }

        /// <summary>
        /// Matches the recovered result to the pending sale by comparing the string forms of the
        /// action identifiers. On a match, the result goes through OnSaleResult like a normal
        /// answer; otherwise the sale is marked Error. Every path, including an exception, ends
        /// with ActualTransac cleared, so the terminal accepts new sales again.
        /// </summary>
        public void VerifyLastTransaction(LastTransactionResult result)
        {
            try
            {
                if (result.error() != null && result.error().code() != CTEPErrorCode.None)
                {
                    ActualTransac.SetStatus(TransacStatus.Error);
                    ActualTransac.Message = result.error().description();
                    Log("" + ActualTransac.Id + " | " + ActualTransac.ActionIdentifier.ToString() + " " + TransacStatus.Error.ToString() + " : " + ActualTransac.Message);
                }
                else
                {
                    // A result with no identifier is compared as an empty string.
                    String mActionIdentifier = result.saleSystemActionIdentifier() == null ? "" : result.saleSystemActionIdentifier().ToString() ;
                    if (mActionIdentifier== ActualTransac.ActionIdentifier.ToString() )
                    {
                        ActualTransac.TerminalResultInfo = result as SaleResult;
                        OnSaleResult(result as SaleResult);
                    }
                    else
                    {
                        ActualTransac.SetStatus(TransacStatus.Error);
                        ActualTransac.Message = "Unsuccessful transaction";

                        Log("" + ActualTransac.Id + " | " + ActualTransac.ActionIdentifier.ToString() + " " + TransacStatus.Error.ToString() + " : " + ActualTransac.Message);
                    }
                }
                ActualTransac = null;
            }
            catch (Exception e)
            {
                Log((ActualTransac != null? ActualTransac.Id.ToString() : "Not ActualTransac Found on Service : ") + e.Message);
                ActualTransac = null;

            }
        }
        /// <summary>
        /// Keeps the pending sale in ActualTransac and only relabels it, so that OnTerminalConnect
        /// can look up its outcome after the terminal reconnects.
        /// </summary>
        public void OnTerminalDisconnect(Terminal terminal)
        {
            Log("Terminal Disconnected");
            TerminalConnected = false;
            ServiceStatus = ServiceStatusEnum.Disconnected;
            oTerminal = null;
            if (ActualTransac != null)
            {
                lock (ActualTransac)
                {
                    ActualTransac.SetStatus(TransacStatus.TerminalDisconnected);
                    ActualTransac.Message = "Terminal disconnected";
                }
            }
        }

        public void OnLastTransactionStatusResult(LastTransactionResult result)
        {
            LastTransaction = result;
        }

        public void OnTerminalEvent(TerminalEvent terminalEvent)
        {
            Log(terminalEvent.description());
        }

        /// <summary>
        /// Prefixes every line with the port and, while a terminal is held, '@' and its identifier,
        /// e.g. port 9000 and terminal ID give '9000@ID : message'.
        /// </summary>
        private void Log(String pcMessage)
        {
            WWService.WriteInfoLog(Port + (Terminal != null ?"@" + Terminal.identifier(): "") + " : " +pcMessage, Port);
        }

        private void LogError(String pcMessage)
        {
            WWService.WriteErrorLog(Port + (Terminal != null ? "@" + Terminal.identifier() : "") + " : " +  pcMessage, Port);
        }
        private void LogWarning(String pcMessage)
        {
            WWService.WriteWarningLog(Port + (Terminal != null ? "@" + Terminal.identifier() : "") + " : " + pcMessage, Port);
        }


        /// <summary>
        /// Ignores the call while another sale is pending. Otherwise it claims the terminal first,
        /// blocks until ten seconds have passed since the stopwatch was last restarted, assigns a
        /// new action identifier, fills in the ticket text and sends the sale with OnSaleResult as
        /// the callback.
        /// </summary>
        public void SendSaleTransaction(TransacClass pTransac)
        {
            if (ActualTransac == null)
            {
                ActualTransac = pTransac;
                ActualTransac.SetStatus(TransacStatus.OnTerminal);
                while (TimePassLastTransaction.Elapsed.TotalSeconds < 10)
                {
                    Thread.Sleep(1000);
                }

                pTransac.ActionIdentifier =getNextSaleSystemActionIdentifier();

                // An empty ticket text becomes the sale's Guid. Otherwise the placeholders
                // @transacid and @client are replaced, e.g. 'Order @client' with client 42 becomes
                // 'Order 42'.
                if (String.IsNullOrEmpty(pTransac.TicketMessage))
                {
                    pTransac.TicketMessage = pTransac.Id.ToString();
                }
                else
                {
                    pTransac.TicketMessage = pTransac.TicketMessage.Replace("@transacid", pTransac.Id.ToString()).Replace("@client",pTransac.Client.ToString());
                }
                try
                {
                    SaleTransaction st = new SaleTransaction().setMerchantText(pTransac.TicketMessage).setDiscretionaryData(_DiscretionaryData).@set(pTransac.ActionIdentifier).@set(new SaleResultDelegate(OnSaleResult));
                    st.setProprietaryData(new List<byte> { 0xAA, 0xBB, 0xCC });
                    Log("New Transaction " + pTransac.Id + " | " + pTransac.ActionIdentifier.ToString() + " Amount " + pTransac.Amount + " send to terminal");

                    // The outcome comes back through OnSaleResult, which frees the terminal.
                    st.send(oTerminal, SaleAction.Sale, pTransac.Amount);
                }
                catch (Exception ex)
                {
                    LogError("Transaction failed " + ex.Message + " trace : " + ex.StackTrace);
                    // The sale never reached the terminal: it ends in error and frees the terminal.
                    ActualTransac.Message = ex.Message;
                    ActualTransac.SetStatus(TransacStatus.Error);
                    ActualTransac = null;
                }
                // Restarted whether or not the send succeeded, so the next sale also waits ten
                // seconds from here.
                TimePassLastTransaction.Restart();
            }
        }

        /// <summary>
        /// Only the last byte varies: it runs 0, 1, … 255, and the byte cast wraps 255 + 1 to 0, so
        /// identifiers repeat every 256 sales.
        /// </summary>
        private SaleSystemActionIdentifier getNextSaleSystemActionIdentifier()
        {
            SaleSystemActionIdentifier mNextId = new SaleSystemActionIdentifier(0x01, 0x02, 0x03,saleSystemActionIdentifierNextLastByte);
            saleSystemActionIdentifierNextLastByte = (byte)(saleSystemActionIdentifierNextLastByte + 1);
            return mNextId;
        }

        /// <summary>
        /// SetBanksysTransaction sets the status to Ok or Error from the result's error code. On
        /// success, the status is set to Ok again and the receipt details are logged. It reads
        /// ActualTransac without a null check, then restarts the spacing stopwatch and frees the
        /// terminal.
        /// </summary>
        public void OnSaleResult(SaleResult result)
        {
            ActualTransac.SetBanksysTransaction(result);
            if (ActualTransac.GetStatus() == TransacStatus.Error)
            {
                Log("Sale transaction failed: " + TransacClass.GetIncidentLib(result.error()) + "\r\n");
            }
            else
            {
                ActualTransac.SetStatus(TransacStatus.Ok);
                String mLog = "Sale transaction " + result.merchantText() + " succeed: {{\r\n";
                mLog += string.Format("t{0}\r\n", result.timeStamp());
                mLog += string.Format("\tBackup mode: {0}\r\n", result.isBackupMode());
                mLog += string.Format("\tauthorized amount: {0}\r\n", result.authorizedAmount());
                mLog += "\tauthorization code: " + result.authorizationCode() + "\r\n";
                if (result.saleSystemActionIdentifier() != null) mLog += string.Format("\tsale system action identifier: {0}\r\n", result.saleSystemActionIdentifier());
                if (result.proprietaryData() != null) mLog += string.Format("\tproprietary data: {0}\r\n", result.proprietaryData());
                mLog += "}\r\n";
                Log(mLog);
            }
            TimePassLastTransaction.Restart();
            ActualTransac = null;

        }
        /// <summary>
        /// Sends a card recognition request with a timeout value of 30; withSale chooses whether a
        /// sale follows recognition. It does not touch ActualTransac, and OnCardInfoResult only
        /// logs the result.
        /// </summary>
        public void executeCardInfoTransaction(bool withSale)
        {
            Log("Send Card Info transaction");

            CardInfoOption option = withSale ? CardInfoOption.SaleAfterRecognition : CardInfoOption.NoSaleAfterRecognition;
            int timeoutS = 30;
            RequestCardInfoTransaction.send(oTerminal, option, timeoutS, OnCardInfoResult);
        }
        public void OnCardInfoResult(RequestCardInfoResult result)
        {
            if (result.error() != null && result.error().code() != CTEPErrorCode.None)
            {
                Log("Card Info transaction failed: " + result.error().description() + "\r\n");
            }
            else
            {
                Log(string.Format("Card Info transaction succeed: {{\r\n\t{0}\r\n\tclipped PAN: {1}\r\n\ttoken: {2}\r\n}}\r\n",
                    result.timeStamp(), result.clippedPAN(), result.token()));
            }
        }
    }


}
