// Stands in for the CTEP library's transaction builders and result types: each request goes to the
// connected terminal and its answer reaches the given delegate on the library's thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CTEPDotNetLib.Transactions.Balance;
using CTEPDotNetLib.Transactions.Retail;

namespace CTEPDotNetLib.Transactions.Retail
{
    public class SaleSystemActionIdentifier
    {
        readonly byte[] Bytes;

        public SaleSystemActionIdentifier(byte b0, byte b1, byte b2, byte b3) => Bytes = new[] { b0, b1, b2, b3 };

        internal static SaleSystemActionIdentifier Parse(string hex) =>
            string.IsNullOrEmpty(hex) ? null : new SaleSystemActionIdentifier(Hex.Bytes(hex)[0], Hex.Bytes(hex)[1], Hex.Bytes(hex)[2], Hex.Bytes(hex)[3]);

        public override string ToString() => Hex.Text(Bytes);
    }

    public class SaleTransaction
    {
        string MerchantText = "";
        List<byte> DiscretionaryData = new List<byte>(), ProprietaryData = new List<byte>();
        SaleSystemActionIdentifier ActionIdentifier;
        SaleResultDelegate OnResult;

        public SaleTransaction setMerchantText(string text) { MerchantText = text ?? ""; return this; }
        public SaleTransaction setDiscretionaryData(List<byte> data) { DiscretionaryData = data ?? new List<byte>(); return this; }
        public SaleTransaction setProprietaryData(List<byte> data) { ProprietaryData = data ?? new List<byte>(); return this; }
        public SaleTransaction set(SaleSystemActionIdentifier identifier) { ActionIdentifier = identifier; return this; }
        public SaleTransaction set(SaleResultDelegate onResult) { OnResult = onResult; return this; }

        /// <summary>Starts the sale on the terminal; the result comes later through the delegate.</summary>
        public void send(Terminal terminal, SaleAction action, double amount)
        {
            if (terminal == null) throw new ArgumentNullException(nameof(terminal));
            terminal.Request("SALE", new Dictionary<string, string>
            {
                ["action"] = action.ToString(),
                ["cents"] = ((long)Math.Round(amount * 100)).ToString(CultureInfo.InvariantCulture),
                ["currency"] = terminal.CurrencyCode,
                ["id"] = ActionIdentifier?.ToString() ?? "",
                ["text"] = MerchantText,
                ["discretionary"] = Hex.Text(DiscretionaryData),
                ["proprietary"] = Hex.Text(ProprietaryData),
            }, fields => OnResult?.Invoke(new SaleResult(fields)));
        }
    }

    public static class LastTransactionStatusTransaction
    {
        /// <summary>Asks the terminal for the last sale it completed (a SaleResult when there is one).</summary>
        public static void send(Terminal terminal, LastTransactionResultDelegate onResult)
        {
            if (terminal == null) throw new ArgumentNullException(nameof(terminal));
            terminal.Request("LAST", new Dictionary<string, string>(),
                fields => onResult?.Invoke(fields.ContainsKey("authorized") ? new SaleResult(fields) : new LastTransactionResult(fields)));
        }
    }

    public static class RequestCardInfoTransaction
    {
        public static void send(Terminal terminal, CardInfoOption option, int timeout, RequestCardInfoResultDelegate onResult)
        {
            if (terminal == null) throw new ArgumentNullException(nameof(terminal));
            terminal.Request("CARDINFO", new Dictionary<string, string> { ["option"] = option.ToString(), ["timeout"] = timeout.ToString() },
                fields => onResult?.Invoke(new RequestCardInfoResult(fields)));
        }
    }

    public class RetailTransactionResult
    {
        protected readonly Dictionary<string, string> Fields;
        readonly CTEPError Error;

        internal RetailTransactionResult(Dictionary<string, string> fields)
        {
            Fields = fields;
            Error = new CTEPError(fields);
        }

        protected string Field(string name) => Fields.TryGetValue(name, out var value) ? value : "";

        public string terminalIdentifier() => Field("terminal");
        public DateTime timeStamp() => DateTime.Parse(Field("time"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        public CTEPError error() => Error;
    }

    public class LastTransactionResult : RetailTransactionResult
    {
        internal LastTransactionResult(Dictionary<string, string> fields) : base(fields) { }

        public SaleSystemActionIdentifier saleSystemActionIdentifier() => SaleSystemActionIdentifier.Parse(Field("id"));
    }

    public class SaleResult : LastTransactionResult
    {
        internal SaleResult(Dictionary<string, string> fields) : base(fields) { }

        public double authorizedAmount() => long.Parse(Field("authorized"), CultureInfo.InvariantCulture) / 100.0;
        public string acquirerId() => Field("acquirer");
        public string cardBrandName() => Field("brandname");
        public string cardBrandIdentifier() => Field("brand");
        public string authorizationCode() => Field("authorization");
        public string clippedPAN() => Field("pan");
        public string clientTicket() => Field("clientticket");
        public string merchantTicket() => Field("merchantticket");
        public bool signatureRequired() => Field("signature") == "1";
        public string merchantText() => Field("text");
        public bool isBackupMode() => Field("backup") == "1";
        public List<byte> proprietaryData() => Hex.Bytes(Field("proprietary")).ToList();
    }

    public class RequestCardInfoResult : RetailTransactionResult
    {
        internal RequestCardInfoResult(Dictionary<string, string> fields) : base(fields) { }

        public string clippedPAN() => Field("pan");
        public string token() => Field("token");
    }

    // Named by the library's delegates only; nothing here asks a terminal for them.
    public class BackupModeResult { }
    public class BackupModeStatusResult { }
    public class CancelRetailResult { }
    public class CheckCardValidityResult { }

    internal static class Hex
    {
        internal static string Text(IEnumerable<byte> bytes) => string.Concat(bytes.Select(b => b.ToString("X2")));

        internal static byte[] Bytes(string hex) =>
            Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
    }
}

namespace CTEPDotNetLib.Transactions.Balance
{
    public static class BalanceTerminalConsultationTransaction
    {
        /// <summary>Asks the terminal for its counters of one acquirer in the current period.</summary>
        public static void send(Terminal terminal, string acquirerIdentifier, BalanceTerminalConsultationResultDelegate onResult)
        {
            if (terminal == null) throw new ArgumentNullException(nameof(terminal));
            terminal.Request("BALANCE", new Dictionary<string, string> { ["acquirer"] = acquirerIdentifier },
                fields => onResult?.Invoke(new BalanceTerminalConsultationResult(fields)));
        }
    }

    public class BalanceTerminalConsultationResult : RetailTransactionResult
    {
        internal BalanceTerminalConsultationResult(Dictionary<string, string> fields) : base(fields) { }

        public List<FinancialCounterInfo> financialCounterInfos() =>
            Enumerable.Range(0, int.Parse(Field("count") == "" ? "0" : Field("count"))).Select(i => new FinancialCounterInfo(Fields, i)).ToList();
    }

    /// <summary>One counter: the totals of one card brand and service in the period.</summary>
    public class FinancialCounterInfo
    {
        readonly Dictionary<string, string> Fields;
        readonly int Index;

        internal FinancialCounterInfo(Dictionary<string, string> fields, int index)
        {
            Fields = fields;
            Index = index;
        }

        string Field(string name) => Fields[name + Index];

        public FinancialCounterInfoAccountedServices accountedService() =>
            (FinancialCounterInfoAccountedServices)Enum.Parse(typeof(FinancialCounterInfoAccountedServices), Field("service"));
        public string cardBrandName() => Field("brandname");
        public string cardBrandIdentifier() => Field("brand");
        public int transactionsNumber() => int.Parse(Field("number"), CultureInfo.InvariantCulture);
        public double cumulativeTotalAmount() => long.Parse(Field("total"), CultureInfo.InvariantCulture) / 100.0;
        public string currencyCode() => Field("currency");
        public string periodNumber() => Field("period");
        public DateTime periodOpeningDate() => DateTime.Parse(Field("opened"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        public string terminalIdentifier() => Fields["terminal"];
    }
}

namespace CTEPDotNetLib.Transactions.AccessTerminalMenu { public class AccessTerminalMenuResult { } }
namespace CTEPDotNetLib.Transactions.EID
{
    /// <summary>
    /// These EID result types, and the MMI, menu, service information and ticket ones below, have
    /// empty bodies here, so none of the data the library's result types carry can be read from
    /// them.
    /// </summary>
    public class EIDCertificateResult { }
    public class EIDDataResult { }
    public class EIDEndSessionResult { }
    public class EIDPictureResult { }
    public class EIDSignDataResult { }
    public class EIDStartSessionResult { }
    public class EIDStatusResult { }
}
namespace CTEPDotNetLib.Transactions.MMI
{
    public class ShowMessageResult { }
    public class VerifyPinResult { }
}
namespace CTEPDotNetLib.Transactions.ServiceInformation { public class ServiceInformationResult { } }
namespace CTEPDotNetLib.Transactions.Ticket { public class PrintTicketResult { } }
