/*
 * Holds the result types of the CTEP terminal. CTEPTransactionResult.From turns a library
 * RetailTransactionResult into one for CTEPTransaction and CTEPPosDevice. It splits the receipt
 * texts into lines and reads back the merchant reference. CTEPFinancialCounterInfo is filled by
 * CTEPPosDevice from the terminal's balance answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CTEPDotNetLib.Transactions.Retail;

namespace EFTServer.Comm.CTEP
{
    public class CTEPReceipts
    {
        public List<string> CardHolderReceipt { get; }
        public List<string> MerchantReceipt { get; }
        public bool SignatureRequired { get; }

        public CTEPReceipts(List<string> cardHolderReceipt, List<string> merchantReceipt, bool signatureRequired)
        {
            // Null lists become empty ones, so both receipt properties are never null.
            CardHolderReceipt = cardHolderReceipt ?? new List<string>();
            MerchantReceipt = merchantReceipt ?? new List<string>();
            SignatureRequired = signatureRequired;
        }
    }

    public class CTEPTransactionResult
    {
        /// <summary>
        /// From sets this true only for a SaleResult whose error code is None.
        /// </summary>
        public bool IsSuccess { get; }
        public string MerchantReference { get; }
        public CTEPReceipts Receipts { get; }
        public string AcquirerId { get; }
        public SaleSystemActionIdentifier SaleSystemActionIdentifier { get; }
        /// <summary>"code - description" of the terminal's error; null without one.</summary>
        public string CTEPError { get; }
        /// <summary>
        /// MerchantText, CardName and CardBrand have private setters and are filled only for sale
        /// results, through the object initializer in From.
        /// </summary>
        public string MerchantText { get; private set; }
        public string AID { get; }
        public string CardName { get; private set; }
        public CardBrandIdentifier CardBrand { get; private set; }

        public CTEPTransactionResult(bool isSuccess, string merchantReference, CTEPReceipts receipts, string acquirerId,
            SaleSystemActionIdentifier saleSystemActionIdentifier, string ctepError)
        {
            IsSuccess = isSuccess;
            MerchantReference = merchantReference;
            Receipts = receipts;
            AcquirerId = acquirerId;
            SaleSystemActionIdentifier = saleSystemActionIdentifier;
            CTEPError = ctepError;
        }

        /// <summary>
        /// From the terminal's answer to a sale or to the last-transaction question; the merchant
        /// reference comes back in the proprietary data the sale carried.
        /// </summary>
        internal static CTEPTransactionResult From(RetailTransactionResult result)
        {
            var error = result.error();
            // Null when the code is None; otherwise the code and description joined by " - ".
            var failure = error.code() == CTEPDotNetLib.CTEPErrorCode.None ? null : error.code() + " - " + error.description();
            // Any other result, such as a LastTransactionResult, gives IsSuccess false, an empty
            // reference, empty receipts and no acquirer. The action identifier survives only when
            // the result is a LastTransactionResult.
            if (!(result is SaleResult sale))
                return new CTEPTransactionResult(false, "", new CTEPReceipts(null, null, false), null,
                    (result as LastTransactionResult)?.saleSystemActionIdentifier(), failure);
            // The proprietary data is decoded as ASCII. CTEPTransaction.Start sent the merchant
            // reference in exactly that encoding.
            return new CTEPTransactionResult(failure == null, Encoding.ASCII.GetString(sale.proprietaryData().ToArray()),
                new CTEPReceipts(Lines(sale.clientTicket()), Lines(sale.merchantTicket()), sale.signatureRequired()),
                sale.acquirerId(), sale.saleSystemActionIdentifier(), failure)
            {
                MerchantText = sale.merchantText(),
                CardName = sale.cardBrandName(),
                CardBrand = Enum.TryParse(sale.cardBrandIdentifier(), out CardBrandIdentifier brand) ? brand : CardBrandIdentifier.NotAvailable,
            };
        }

        /// <summary>
        /// Carriage returns are dropped and the text is split at '\n': "A\r\nB" gives ["A", "B"],
        /// "A\n" gives ["A", ""], and null or "" gives an empty list.
        /// </summary>
        static List<string> Lines(string ticket) =>
            string.IsNullOrEmpty(ticket) ? new List<string>() : ticket.Replace("\r", "").Split('\n').ToList();
    }

    /// <summary>The totals of one card brand and service in the terminal's current period.</summary>
    public class CTEPFinancialCounterInfo
    {
        public string Name { get; set; }
        public string TerminalIdentifier { get; set; }
        public CardBrandIdentifier CardBrand { get; set; }
        public string CardBrandName { get; set; }
        public int TransactionsNumber { get; set; }
        public decimal CumulativeTotalAmount { get; set; }
        public string CurrencyCode { get; set; }
        public string PeriodNumber { get; set; }
        public DateTime? PeriodOpeningDate { get; set; }
        public DateTime? PeriodClosingDate { get; set; }
    }
}
