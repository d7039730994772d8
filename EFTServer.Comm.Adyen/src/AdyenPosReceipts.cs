/*
 * Wraps a set of receipts from the library. The response header becomes a TransactionProgressInfo,
 * the merchant and cardholder receipts are each wrapped in a new AdyenPosReceipt, and the receipt
 * type string is matched against ReceiptTypes. TransactionProgressInfo is also the shape that
 * transaction progress, signature and completion events carry.
 */
using System;
using System.Collections.Generic;
using Adyen;

namespace EFTServer.Comm.Adyen
{
    public class AdyenPosReceipts
    {
        private readonly Receipts _receipts;

        public AdyenPosReceipts(Receipts receipts)
        {
                this._receipts = receipts;
        }

        public TransactionProgressInfo GetResponseHeader()
        {
            var header = _receipts.GetResponseHeader();
            return header.ToProgressInfo();
        }

        public AdyenPosReceipt GetMerchantReceipt()
        {
            //where max 40 char print
            return new AdyenPosReceipt(this._receipts.GetMerchantReceipt());
        }

        public AdyenPosReceipt GetCardHolderReceipt()
        {
            //where max 40 char print
            return new AdyenPosReceipt(this._receipts.GetCardHolderReceipt());
        }

        /// <summary>
        /// Matching ignores case; a string that parses to no value falls back to Unknown.
        /// </summary>
        public ReceiptTypes ReceiptType => Enum.TryParse(_receipts.GetReceiptType(), /*ignoreCase:*/ true, out ReceiptTypes result) ? result : ReceiptTypes.Unknown;
    }

    public class TransactionProgressInfo
    {
        public TenderState TenderState { get; set; }
        public string RefusalReason { get; set; }
        public Dictionary<string, string> Payload { get; set; }
    }
}
