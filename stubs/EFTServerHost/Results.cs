// Stands in for the EFT server host's SDK: transaction results, receipts and their lines,
// reconciliation reports, card types, plug-in configuration and the host's texts.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace EFTServer
{
    public enum TransactionResultEnum { Success, Failed, Problem }

    public class TransactionResult
    {
        public TransactionResultEnum Result { get; set; }
        public string Message { get; set; }
        public string ReceiptNumber { get; }
        public int Amount { get; }
        public List<EFTReceipt> Receipts { get; set; }
        public CardType CardType { get; set; }

        public TransactionResult(TransactionResultEnum result, string message, string receiptNumber, int amount = 0,
            List<EFTReceipt> receipts = null, CardType cardType = CardType.Unknown)
        {
            Result = result;
            Message = message;
            ReceiptNumber = receiptNumber;
            Amount = amount;
            Receipts = receipts ?? new List<EFTReceipt>();
            CardType = cardType;
        }

        public TransactionResult(TransactionResultEnum result, string message, string receiptNumber, EFTReceipt receipt, CardType cardType = CardType.Unknown)
            : this(result, message, receiptNumber, 0, new List<EFTReceipt> { receipt }, cardType)
        {
        }
    }

    public enum ReceiptType { Card, Merchant }

    public class PrintLine
    {
        public string Text { get; }
        public bool Bold { get; }
        public bool Underline { get; }
        public bool Large { get; }

        public PrintLine() : this("") { }

        public PrintLine(string text, bool bold = false, bool underline = false, bool large = false)
        {
            Text = text ?? "";
            Bold = bold;
            Underline = underline;
            Large = large;
        }

        public override string ToString() => Text;
    }

    public class EFTReceipt
    {
        public string Reference { get; }
        public ReceiptType Type { get; }
        public List<PrintLine> Lines { get; }

        /// <summary>With trim, trailing spaces and the empty lines at both ends are left out.</summary>
        public EFTReceipt(string reference, ReceiptType type, IEnumerable<PrintLine> lines, bool trim = false)
        {
            Reference = reference;
            Type = type;
            Lines = trim
                ? lines.Select(l => new PrintLine(l.Text.TrimEnd(), l.Bold, l.Underline, l.Large))
                    .SkipWhile(l => l.Text == "").Reverse().SkipWhile(l => l.Text == "").Reverse().ToList()
                : lines.ToList();
        }

        public override string ToString() => string.Join(Environment.NewLine, Lines);
    }

    /// <summary>Totals per card type for a shift, as the terminal counted them.</summary>
    public class ReconciliationReport
    {
        public string Shift { get; }
        public string TerminalId { get; }
        public List<ReconciliationCard> Cards { get; } = new List<ReconciliationCard>();

        public ReconciliationReport(string shift, string terminalId)
        {
            Shift = shift;
            TerminalId = terminalId;
        }

        public void Add(ReconciliationCard card) => Cards.Add(card);
    }

    public class ReconciliationCard
    {
        public CardType CardType { get; }
        public bool Counted { get; }
        public int Count { get; }
        public decimal Total { get; }

        public ReconciliationCard(CardType cardType, bool counted, int count, decimal total)
        {
            CardType = cardType;
            Counted = counted;
            Count = count;
            Total = total;
        }
    }

    public enum CardType
    {
        Unknown, BANCONTACT, BCMCMO, BCMCMOP4, MAESTRO, MASTERCARD, MASTERCARDDEBIT, MMD, MPP, VISA, VISAELECTRON,
        VISAQUICKWAVE, VPAY, VPAYTAXFORM, EXCLUSIV, CLEAR, NIL, EDENRED, KLIMAREKENING,
    }

    public static class CardTypeHelper
    {
        /// <summary>Card types by the registered application identifiers (EMV AID) of the schemes.</summary>
        static readonly Dictionary<string, CardType> ByAId = new Dictionary<string, CardType>
        {
            ["A0000000031010"] = CardType.VISA,
            ["A0000000032010"] = CardType.VISAELECTRON,
            ["A0000000032020"] = CardType.VPAY,
            ["A0000000041010"] = CardType.MASTERCARD,
            ["A0000000043060"] = CardType.MAESTRO,
        };

        public static CardType GetCardInfoByAId(string aid) =>
            aid != null && ByAId.TryGetValue(aid.ToUpperInvariant(), out var cardType) ? cardType : CardType.Unknown;

        /// <summary>By AID, else by the card's name.</summary>
        public static CardType GetCardInfo(string aid, string cardName)
        {
            var cardType = GetCardInfoByAId(aid);
            if (cardType == CardType.Unknown && Enum.TryParse(cardName?.Replace(" ", ""), true, out CardType byName))
                cardType = byName;
            return cardType;
        }
    }

    public enum ReceiptOutputEnum { None }

    public enum CurrencyEnum { CurrencySelectionByCard }

    public interface IConfiguration { }

    /// <summary>The settings every plug-in has; Save hands them to the host to keep.</summary>
    public abstract class ConfigurationBase
    {
        readonly Action<ITerminal, IConfiguration> SaveAction;
        public ReceiptOutputEnum ReceiptOutput { get; set; }
        public bool Logging { get; set; }
        public string LanguageCode { get; set; }
        public CurrencyEnum Currency { get; set; }
        public string Password { get; set; }

        protected ConfigurationBase(Action<ITerminal, IConfiguration> save, ReceiptOutputEnum receiptOutput, bool logging,
            string languageCode, CurrencyEnum currency, string password)
        {
            SaveAction = save;
            ReceiptOutput = receiptOutput;
            Logging = logging;
            LanguageCode = languageCode;
            Currency = currency;
            Password = password;
        }

        public void Save(ITerminal terminal) => SaveAction?.Invoke(terminal, (IConfiguration)this);
    }

    /// <summary>A settings name read from a resource class's static property of that name.</summary>
    public class ResDisplayNameAttribute : DisplayNameAttribute
    {
        public ResDisplayNameAttribute(Type resourceType, string name)
            : base((string)resourceType.GetProperty(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null) ?? name)
        {
        }
    }

    /// <summary>The host's texts for the messages and buttons it shows for a plug-in.</summary>
    public static class ConfigRes
    {
        public static string DlgCancel => "Cancel";
        public static string DlgYes => "Yes";
        public static string DlgNo => "No";
        public static string MSG_BUSY_WITH_PAYMENT => "Busy with payment";
        public static string MSG_BUSY_WITH_REFUND => "Busy with refund";
        public static string MSG_START_REPRINTING => "Reprinting the last transaction";
        public static string MSG_PRINTING_SUMMARY_REPORT => "Printing the summary report";
        public static string RECONCILIATION_TITLE => "RECONCILIATION";
        public static string RECONCILIATION_NO_CARD_TOTALS => "No card totals";
        public static string ManualApproveTransaction => "The terminal did not report the result. Was the payment approved?";
        public static string ManuallyApproved => "Manually approved";
        public static string ManuallyDisapproved => "Manually disapproved";
        public static string TerminalDisconnectedWaiting => "Terminal disconnected, waiting for it to come back";
        public static string TransactionFailed => "Transaction failed";
    }
}
