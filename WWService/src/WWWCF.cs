/*
 * Implements the service contract over two shared lists on WWService: TerminalList of port
 * listeners and TransacList of transactions. NewTransac validates a request and appends a
 * TransacClass to TransacList, returning its Id; a client then polls GetTransacStatus with that
 * Id, and RemoveTransac can cancel it while it is still Waiting. Terminals are looked up by Port
 * for configuration calls and by GetTerminalIdentifier for transaction calls. Most answers are
 * StatusReponseClass objects with a numeric StatusCode, a Status text and a Description,
 * serialized to a string.
 */
using System;
using System.Text;
using System.Xml.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Collections.Generic;

using CTEPDotNetLib;

using WWTransac;

using WWService.Banksys;

namespace WWService
{
    /// <summary>
    /// Holds no state of its own; every call reads or changes WWService.TerminalList and
    /// WWService.TransacList, so all instances see the same terminals and transactions.
    /// </summary>
    internal class WWWCF : IWWWCF
    {
        #region SERVICE
        /// <summary>
        /// Stops and removes the listener on pPort only when its status text is exactly "Listen";
        /// an unknown port or a listener in any other status is left in place, and the void return
        /// gives the caller no sign of which happened.
        /// </summary>
        public void RemoveTerminal(int pPort)
        {
            PortListenerClass pt = WWService.TerminalList.Find(x => x.Port == pPort);

            if (pt != null)
            {
                if (pt.GetStatus() == "Listen")
                {
                    // The listener is stopped first, then taken out of the list, then the removal
                    // is logged under its port.
                    pt.ServiceStop();
                    WWService.TerminalList.Remove(pt);
                    WWService.WriteInfoLog(pPort + " is removed", pPort);
                }
            }
        }

        /// <summary>
        /// Returns "OK" or an error text. The accepted range is 0 to 65535 inclusive, so 0 passes
        /// while -1 or 65536 are rejected.
        /// </summary>
        public string AddTerminal(int pPort, string pDescription)
        {
            if (pPort < 0 || pPort > 65535)
                return "Port is out of range";

            // A second listener for the same port is refused, so this method never adds a
            // duplicate port to TerminalList.
            if (WWService.TerminalList.Find(x => x.Port == pPort) != null)
                return "Port " + pPort + " already exist for listen banksys terminal";

            WWService.TerminalList.Add(new PortListenerClass(pPort, pDescription));

            return "OK";
        }
        #endregion
        #region PORT LISTENER
        /// <summary>
        /// Builds one line per connected terminal as "identifier*description", each ended by
        /// AppendLine's newline; terminals whose TerminalConnected() is false are skipped, and with
        /// none connected the result is an empty string.
        /// </summary>
        public string GetTerminalList()
        {
            // The loop runs over the array from ToArray rather than over TerminalList itself.
            var terminalList = WWService.TerminalList.ToArray();

            var sb = new StringBuilder();

            foreach (var t in terminalList)
                if (t.TerminalConnected())
                    sb.AppendLine(t.GetTerminalIdentifier() + "*" + t.Description);

            return sb.ToString();
        }

        /// <summary>
        /// Serializes each listener's GetTerminalInfo() result, one string per listener in
        /// TerminalList order, including listeners with no connected terminal.
        /// </summary>
        public string[] GetAllTerminalInfo()
        {
            PortListenerClass[] arr = WWService.TerminalList.ToArray();

            List<string> lstReponse = new List<string>();
            
            for(int i = 0; i < arr.Length; i++)
                lstReponse.Add(Serializing.SerializeObject(arr[i].GetTerminalInfo()));
            
            return lstReponse.ToArray();
        }
        #endregion
        #region TRANSAC
        /// <summary>
        /// Reports the version of the process entry assembly, which may differ from the assembly
        /// holding this class.
        /// </summary>
        public string ServiceVersion()
        {
            return Assembly.GetEntryAssembly().GetName().Version.ToString();
        }


        /// <summary>
        /// Add a new transaction
        /// </summary>
        /// <returns>An objet transaction id is OK, to verify is status equal OK</returns>
        public string NewTransac(double pValue, string pTerminal, string pTicketText)
        {
            // Checks run in the order terminal, amount, busy terminal, and the first failure
            // returns with StatusCode -1, 0 or -7. On success StatusCode is 1 and Description
            // holds the new transaction Id that the client passes to GetTransacStatus or
            // RemoveTransac.
            StatusReponseClass SR = new StatusReponseClass();

            // The caller's address is read from the WCF incoming message properties; it is logged
            // and passed to the new TransacClass.
            string ipRemote = (OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as
                                RemoteEndpointMessageProperty).Address;

            WWService.WriteInfoLog("NewTransac receive by " + ipRemote + " for terminal '" + pTerminal + "' Amount " + pValue + " Ticket Expression '" + pTicketText + "'", 6127);

            // The terminal is matched by its identifier, not by port, so a listener whose
            // identifier is still null never matches a non-null pTerminal.
            PortListenerClass trm = WWService.TerminalList.Find(x => x.GetTerminalIdentifier() == pTerminal);

            if (trm == null)
            {
                SR.StatusCode = -1;
                SR.Status = "Error";
                SR.Description = "Terminal Error";
                return Serializing.SerializeObject(SR);
            }
            // Zero or negative amounts are rejected; for example 0.0 gives StatusCode 0 with
            // "Invalid Amount".
            if (pValue <= 0)
            {
                SR.StatusCode = 0;
                SR.Status = "Error";
                SR.Description = "Invalid Amount";
                return Serializing.SerializeObject(SR);
            }

            // A terminal that already has a current transaction refuses another one.
            if (trm.GetActualTransaction() != null)
            {
                SR.StatusCode = -7;
                SR.Status = "Error";
                SR.Description = "Rejected, Transaction already running on Terminal";
                return Serializing.SerializeObject(SR);

            }

            TransacClass TR = new TransacClass(ipRemote, pValue, pTerminal, pTicketText);

            // The transaction is only appended to the shared list here; nothing in this class
            // sends it to the terminal.
            WWService.TransacList.Add(TR);

            SR.StatusCode = 1;
            SR.Status = "OK";
            SR.Description = TR.Id.ToString();
            return Serializing.SerializeObject(SR);
        }

        /// <summary>
        /// Cancels only a transaction still in Waiting; any other state returns StatusCode -1 with
        /// the current state name, and an unknown ID returns -2 "Unknow".
        /// </summary>
        public string RemoveTransac(string pID)
        {
            var StatusReponse = new StatusReponseClass();

            TransacClass t = WWService.TransacList.Find(x => x.Id.ToString() == pID);

            if (t == null)
            {
                StatusReponse.StatusCode = -2;
                StatusReponse.Status = "Unknow";
                StatusReponse.Description = "Invalid Transac ID, may be this ID is ended ?";

                return Serializing.SerializeObject(StatusReponse);

            }

            // Locking the transaction makes the Waiting check and the change to Cancelled one step
            // against other code that locks the same object.
            lock (t)
            {
                if (t.GetStatus() == TransacStatus.Waiting)
                {
                    t.SetStatus(TransacStatus.Cancelled);

                    StatusReponse.StatusCode = 1;
                    StatusReponse.Status = "Cancelled";
                    StatusReponse.Description = "Transaction " + pID + " Cancelled at " + DateTime.Now;
                }
                else
                {
                    StatusReponse.StatusCode = -1;
                    StatusReponse.Status = t.GetStatus().ToString();
                    StatusReponse.Description = "Transaction " + pID + " cannot be cancelled";
                }
            }

            return Serializing.SerializeObject(StatusReponse);

        }

        /// <summary>
        /// Maps each TransacStatus to a fixed StatusCode: Waiting 0, OnTerminal 1, Ok 2, OkMsg 3,
        /// Error 4, Cancelled 5, TerminalDisconnected 6, TerminalReconnected 7, and Initialize or
        /// any other value -1; -2 means the ID is not in TransacList. Clients read these numbers,
        /// so changing one changes what every caller receives.
        /// </summary>
        public string GetTransacStatus(string pID)
        {
            var StatusReponse = new StatusReponseClass();

            TransacClass t = WWService.TransacList.Find(x => x.Id.ToString() == pID);

            if (t == null)
            {
                StatusReponse.StatusCode = -2;
                StatusReponse.Status = "Unknow";
                StatusReponse.Description = "Invalid Transac ID, may be this ID is ended ?";

                return Serializing.SerializeObject(StatusReponse);

            }

            // Description carries the terminal for OnTerminal and t.Message for OkMsg, Error and
            // Cancelled; every other case leaves it empty.
            switch (t.GetStatus())
            {
                case TransacStatus.Waiting:
                    StatusReponse.StatusCode = 0;
                    StatusReponse.Status = TransacStatus.Waiting.ToString();
                    StatusReponse.Description = "";
                    break;
                case TransacStatus.OnTerminal:
                    StatusReponse.StatusCode = 1;
                    StatusReponse.Status = TransacStatus.OnTerminal.ToString();
                    StatusReponse.Description = t.Terminal;
                    break;
                case TransacStatus.Ok:
                    StatusReponse.StatusCode = 2;
                    StatusReponse.Status = TransacStatus.Ok.ToString();
                    StatusReponse.Description = "";
                    break;
                case TransacStatus.OkMsg:
                    StatusReponse.StatusCode = 3;
                    StatusReponse.Status = TransacStatus.OkMsg.ToString();
                    StatusReponse.Description = t.Message;
                    break;
                case TransacStatus.Error:
                    StatusReponse.StatusCode = 4;
                    StatusReponse.Status = TransacStatus.Error.ToString();
                    StatusReponse.Description = t.Message;
                    break;
                case TransacStatus.Cancelled:
                    StatusReponse.StatusCode = 5;
                    StatusReponse.Status = TransacStatus.Cancelled.ToString();
                    StatusReponse.Description = t.Message;
                    break;

                case TransacStatus.TerminalDisconnected:
                    StatusReponse.StatusCode = 6;
                    StatusReponse.Status = TransacStatus.TerminalDisconnected.ToString();
                    StatusReponse.Description = "";
                    break;

                case TransacStatus.TerminalReconnected:
                    StatusReponse.StatusCode = 7;
                    StatusReponse.Status = TransacStatus.TerminalReconnected.ToString();
                    StatusReponse.Description = "";
                    break;

                case TransacStatus.Initialize:
                default:
                    StatusReponse.StatusCode = -1;
                    StatusReponse.Status = t.GetStatus().ToString();
                    StatusReponse.Description = "";
                    break;

            }

            return Serializing.SerializeObject(StatusReponse);
        }

        /// <summary>
        /// Copies the terminal's last transaction and its TerminalResultInfo fields into a
        /// TransactionReponseClass and serializes it. Any exception, including the one raised when
        /// the last transaction or its result info is null, comes back as "Error : " plus its
        /// message instead of reaching the WCF caller.
        /// </summary>
        public string GetLastTransaction(string pTerminal)
        {
            PortListenerClass trm = WWService.TerminalList.Find(x => x.GetTerminalIdentifier() == pTerminal);

            if (trm != null)
            {
                try
                {
                    var t = trm.GetLastTransaction();

                    var TransactionReponseInfo = new TransactionReponseClass();

                    TransactionReponseInfo.AcquiredId = t.TerminalResultInfo.acquirerId();
                    TransactionReponseInfo.CardName = t.TerminalResultInfo.cardBrandName();
                    TransactionReponseInfo.CardIdentifier = t.TerminalResultInfo.cardBrandIdentifier();
                    TransactionReponseInfo.AuthorizationCode = t.TerminalResultInfo.authorizationCode();
                    // The amount comes from the transaction itself, not from the terminal result.
                    TransactionReponseInfo.AuthorizedAmount = t.Amount;
                    TransactionReponseInfo.ClippedPAN = t.TerminalResultInfo.clippedPAN();
                    TransactionReponseInfo.CustomerTicket = t.TerminalResultInfo.clientTicket();
                    TransactionReponseInfo.MerchantTicket = t.TerminalResultInfo.merchantTicket();
                    TransactionReponseInfo.State = t.GetStatus().ToString();
                    TransactionReponseInfo.Message = t.Message;
                    TransactionReponseInfo.SignatureRequired = t.TerminalResultInfo.signatureRequired();

                    TransactionReponseInfo.TransacReceived = t.TransacReceived;
                    TransactionReponseInfo.TransacTerminate = t.TransacTerminate;

                    return Serializing.SerializeObject(TransactionReponseInfo);

                }
                catch (Exception e)
                {
                    return "Error : " + e.Message;
                }
            }

            return "Error : Terminal " + pTerminal + " is not found";
        }

        /// <summary>
        /// Lists every listener as "port*description", whether or not a terminal is connected.
        /// </summary>
        public string[] GetPortListened()
        {
            List<string> str = new List<string>();

            foreach(PortListenerClass pt in WWService.TerminalList.ToArray())
                str.Add(pt.Port + "*" + pt.Description);

            return str.ToArray();
        }

        /// <summary>
        /// Returns an array whose length depends on the case: ["No listened"] for an unknown port,
        /// [status] when no terminal identifier is known yet, [identifier, "Waiting Transaction"]
        /// when idle, or [identifier, "On Transaction", id] while a transaction runs.
        /// </summary>
        public string[] GetPortStatus(int pPort)
        {
            PortListenerClass trm = null;

            List<string> str = new List<string>();

            trm = WWService.TerminalList.Find(x => x.Port == pPort);



            if (trm == null)
                str.Add("No listened");
            else
            {
                if (trm.GetTerminalIdentifier() == null)
                    str.Add(trm.GetStatus());
                else
                {
                    str.Add(trm.GetTerminalIdentifier());

                    var trans = trm.GetActualTransaction();

                    if (trans != null)
                    {
                        // Locks the transaction while reading its Id; RemoveTransac locks the same
                        // object.
                        lock (trans)
                        {
                            str.Add("On Transaction");
                            str.Add(trans.Id.ToString());
                        }
                    }
                    else
                        str.Add("Waiting Transaction");
                }
            }


            return str.ToArray();
        }
        #endregion
        #region DEBUG
        /// <summary>
        /// Returns the Id of every transaction in TransacList, iterating the shared list directly
        /// rather than an array from ToArray.
        /// </summary>
        public string[] GetTransactionList()
        {
            List<string> str = new List<string>();

            foreach (var t in WWService.TransacList)
                str.Add(t.Id.ToString());

            return str.ToArray();
        }

        /// <summary>
        /// An unknown ID yields an empty string rather than a serialized error object.
        /// </summary>
        public string GetTransactionReponse(string pID)
        {
            var transac = WWService.TransacList.Find(x => x.Id.ToString() == pID);

            if (transac != null)
                return Serializing.SerializeObject(transac.GetTransactionReponse());

            return "";
        }

        /// <summary>
        /// Returns five fields in a fixed order: received time, status, amount, terminal, client.
        /// An unknown ID gives an empty array.
        /// </summary>
        public string[] GetTransactionInfo(string pID)
        {
            var t = WWService.TransacList.Find(x => x.Id.ToString() == pID);

            if (t != null)
            {
                string[] str = new string[5];

                str[0] = t.TransacReceived.ToString();
                str[1] = t.GetStatus().ToString();
                str[2] = t.Amount.ToString();
                str[3] = t.Terminal.ToString();
                str[4] = t.Client;

                return str;
            }

            return new string[0];

        }
        #endregion
    }
}
