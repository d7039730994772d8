using System;
using CTEPDotNetLib;
using CTEPDotNetLib.Transactions.Retail;
using System.Threading;
using WWTransac;

namespace WWService
{
    /// <summary>
    /// One sale request with its status, timestamps and terminal result, and its conversion into a
    /// TransactionReponseClass reply.
    /// </summary>
    public class TransacClass
    {
        private readonly Guid _Id;
        public Guid Id { get { return _Id; } }
        public String Client { get; }
        public double Amount { get; }
        public String Message { get; set; }
        public String Terminal { get; }
        public DateTime? TransacReceived { get; private set; }
        public DateTime? TransacTerminate { get; private set; }
        public SaleResult TerminalResultInfo { get; internal set; }
        public SaleSystemActionIdentifier ActionIdentifier { get; internal set; }
        public SaleTransaction SaleTransaction { get; internal set; }
        public String TicketMessage { get; internal set; }
        public TransacStatus Status = TransacStatus.Initialize;

        public TransacClass(String pClient ,double pAmount,String pTerminal ,String pTicketMessage)
        {
            // Each new request gets a fresh unique Id used in logs and ticket text.
            _Id = Guid.NewGuid();
            Client = pClient;
            Amount = pAmount;
            Status = TransacStatus.Waiting;
            TicketMessage = pTicketMessage;
            Message = "";
            Terminal = pTerminal;
            TransacReceived = DateTime.Now;
        }

        /// <summary>
        /// Builds a transaction from the terminal's last transaction result; the result is cast to
        /// SaleResult, so it must be a sale.
        /// </summary>
        public TransacClass(LastTransactionResult LastTransac)
        {
            // new Guid() is the all-zero Guid, so every transaction built this way shares the same
            // Id.
            _Id = new Guid();
            Client = "";
            // The authorized amount goes through its string form to get a double, so parsing
            // follows the current culture.
            Amount = Double.Parse((LastTransac as SaleResult).authorizedAmount().ToString());
            Terminal = LastTransac.terminalIdentifier();
            TransacReceived = LastTransac.timeStamp();
            if (LastTransac.error() != null && LastTransac.error().code() != CTEPErrorCode.None)
            {
                Status = TransacStatus.Error;
                Message = LastTransac.error().description();
            }
            else
            {
                Status = TransacStatus.Ok;
                Message = (LastTransac as SaleResult).clientTicket();
            }
            TerminalResultInfo = (LastTransac as SaleResult);

        }

        public TransacStatus GetStatus()
        {
            return Status;
        }

        public void SetStatus(TransacStatus pNewStatus)
        {
            Status = pNewStatus;
            // Every status change is logged under fixed port 10 rather than a terminal port.
            WWService.WriteInfoLog(Id.ToString() + " Change Status to " + pNewStatus.ToString(), 10);

            // Only final states stamp the termination time; intermediate states leave it unset.
            switch (pNewStatus)
            {
                case TransacStatus.Ok:
                case TransacStatus.OkMsg:
                case TransacStatus.Error:
                    TransacTerminate = DateTime.Now;
                    break;
            }
        }
        internal void SetBanksysTransaction(SaleResult pSaleResult)
        {
            TerminalResultInfo = pSaleResult;
            if (TerminalResultInfo.error() != null && TerminalResultInfo.error().code() != CTEPErrorCode.None)
            {
                Message = TerminalResultInfo.error().description();
                SetStatus(TransacStatus.Error);
            }
            else
            {
                SetStatus(TransacStatus.Ok);
            }
        }

        public TransactionReponseClass GetTransactionReponse()
        {
            TransactionReponseClass oRetour = new TransactionReponseClass();
            oRetour.TransacReceived = this.TransacReceived;
            oRetour.TransacTerminate = this.TransacTerminate;
            // Error replies carry empty card and ticket fields; other non-final states return only
            // the timestamps.
            if (Status == TransacStatus.Error)
            {
                oRetour.State = "Error";
                oRetour.Message = Message;
                oRetour.CardIdentifier = "";
                oRetour.CardName = "";
                oRetour.CustomerTicket = "";

            }
            else
            {
                // Requires TerminalResultInfo to be set whenever the status is Ok or OkMsg, since
                // it is read without a null check.
                if (Status == TransacStatus.Ok || Status == TransacStatus.OkMsg)
                {
                    oRetour.State = Status.ToString();
                    oRetour.Message = Message;
                    oRetour.CardIdentifier = TerminalResultInfo.cardBrandIdentifier();
                    oRetour.CardName = TerminalResultInfo.cardBrandName();
                    oRetour.AcquiredId = TerminalResultInfo.acquirerId();
                    oRetour.AuthorizationCode = TerminalResultInfo.authorizationCode();
                    oRetour.AuthorizedAmount = double.Parse(TerminalResultInfo.authorizedAmount().ToString());
                    oRetour.CustomerTicket = TerminalResultInfo.clientTicket();
                    oRetour.MerchantTicket = TerminalResultInfo.merchantTicket();
                    oRetour.ClippedPAN = TerminalResultInfo.clippedPAN();
                    oRetour.SignatureRequired = TerminalResultInfo.signatureRequired();
                }
            }
            return oRetour;
        }

        /// <summary>
        /// Maps the terminal's incident code to a readable prefix plus the library description;
        /// unlisted codes give an empty string.
        /// </summary>
        public static string GetIncidentLib(CTEPError ErrorCode)
        {
            switch (ErrorCode.incidentCode())
            {
                case "0000": return "Positive message - " + ErrorCode.description();// No error to report
                case "0001": return "Partial approval - " + ErrorCode.description();// Transaction okay, but an amount greater than 0 and smaller than the amount proposed (or even nil) was obtained
                case "1802": return "Unexpected message - " + ErrorCode.description();// The message sent is correct but not expected, concerning e.g. the current transaction
                case "1803": return "Timeout expiration - " + ErrorCode.description();// Timeout expired among others (no answer from the acquisition source)
                case "1811": return "Technical problem - " + ErrorCode.description();// Technical problem due to denied access to a resource.
                case "1822": return "Connection failure - " + ErrorCode.description();// Connection failure.
                case "1823": return "Resereved - " + ErrorCode.description();//Reserved between 1801 and 1899  application-specific errors indications
                case "2000": return "Unknown acquirer identifier - " + ErrorCode.description();// The acquirer identifier specified is not a known value
                case "2100": return "Unsupported balance action code - " + ErrorCode.description();// The balance action code present in a reward fype command is not supported.
                case "2625": return "Corrupted message - " + ErrorCode.description();// Incorrect message received (e.g. incorrect format).
                case "2628": return "External Equipment Cancellation - " + ErrorCode.description();//  The transaction has been terminated by the external equipment
                case "2629": return "User Cancellation - " + ErrorCode.description();// The transaction has been terminated as the result of a specific action performed at the cardholder terminal level
                case "2630": return "Device cancellation - " + ErrorCode.description();// The transaction has been terminated as the result of a specific action performed at the cardholder terminal level

                case "2631": return "Host cancellation - " + ErrorCode.description();// The transaction has been terminated as the result of a specific action performed at the host level
                case "2632": return "Host error - " + ErrorCode.description();// The transaction has been cancelled because of an internal error not related to acquiring operation. This code is also associated with the 6302 code
            }
            return "";
        }
    }
}
