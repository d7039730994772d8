/*
 * Plain data carrier for a transaction's outcome: card and authorisation details, customer and
 * merchant ticket text, state, message, authorised amount and two optional times.
 */
using System;

namespace WWTransac
{
    public class TransactionReponseClass
    {
        public string AcquiredId;
        public string CardName;
        public string CardIdentifier;
        public string AuthorizationCode;
        public string ClippedPAN;
        public string CustomerTicket;
        public string MerchantTicket;
        public string State;
        public string Message;
        public double AuthorizedAmount;
        public bool SignatureRequired;
        /// <summary>
        /// Nullable, so either time may be absent.
        /// </summary>
        public DateTime? TransacReceived;
        public DateTime? TransacTerminate;
    }
}
