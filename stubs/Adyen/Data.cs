// Stand-in for the data objects of the Adyen POS library that the wrapper in 006 reads: response
// header, final response, additional data, app info, cancel/refund reference, tender options,
// receipts and the store report. Like the library's collections they count from 1.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Adyen
{
    public class ResponseHdr
    {
        internal readonly string State;
        readonly int _hasSignature, _hasReceipt;
        readonly string _receiptType;
        readonly Dictionary<string, string> _data;

        internal ResponseHdr(string state, int hasSignature, int hasReceipt, string receiptType, Dictionary<string, string> data)
        {
            State = state;
            _hasSignature = hasSignature;
            _hasReceipt = hasReceipt;
            _receiptType = receiptType;
            _data = data;
        }

        public void GetTenderState(ref object tenderState, ref object hasSignatureData, ref object hasReceiptData, ref object receiptType)
        {
            tenderState = State;
            hasSignatureData = _hasSignature;
            hasReceiptData = _hasReceipt;
            receiptType = _receiptType;
        }

        public AdditionalData GetAdditionalData() => new AdditionalDataClass(_data);
    }

    public class FinalResponseClass : FinalResponse
    {
        readonly ResponseHdr _header;
        readonly string _authCode, _refusalReason;

        internal FinalResponseClass(ResponseHdr header, string authCode, string refusalReason)
        {
            _header = header;
            _authCode = authCode;
            _refusalReason = refusalReason;
        }

        public ResponseHdr GetResponseHeader() => _header;

        public void GetFinalResult(ref object AuthCode, ref object refusalReason)
        {
            AuthCode = _authCode;
            refusalReason = _refusalReason;
        }
    }

    /// <summary>Key/value pairs at positions 1..Count.</summary>
    public class AdditionalDataClass : AdditionalData
    {
        readonly List<KeyValuePair<object, object>> _items = new List<KeyValuePair<object, object>>();

        public AdditionalDataClass() { }

        internal AdditionalDataClass(Dictionary<string, string> data)
        {
            foreach (var item in data) Add(item.Key, item.Value);
        }

        internal AdditionalDataClass Add(string key, string value)
        {
            _items.Add(new KeyValuePair<object, object>(key, value));
            return this;
        }

        public void GetData(int id, ref object key, ref object value)
        {
            var item = _items[id - 1];
            key = item.Key;
            value = item.Value;
        }

        public void SetData(int id, ref object key, ref object value)
        {
            if (id < 1) throw new ArgumentOutOfRangeException(nameof(id));
            while (_items.Count < id) _items.Add(default);
            _items[id - 1] = new KeyValuePair<object, object>(key, value);
        }

        public int Count() => _items.Count;

        internal static Dictionary<string, string> Read(AdditionalData data)
        {
            var result = new Dictionary<string, string>();
            for (var i = 1; data != null && i <= data.Count(); i++)
            {
                object key = null, value = null;
                data.GetData(i, ref key, ref value);
                if (key != null) result[key.ToString()] = value?.ToString() ?? "";
            }
            return result;
        }
    }

    /// <summary>What a registered application may use: the stand-in's currencies, two payment methods, its merchant accounts.</summary>
    public class AppInfoClass : AppInfo
    {
        /// <summary>
        /// This stub gives every merchant the same two payment methods, while the library lists the
        /// methods enabled for the registered application.
        /// </summary>
        static readonly string[][] Methods = { new[] { "card", "Card" }, new[] { "giftcard", "Gift card" } };
        readonly string[] _currencies;
        readonly List<string> _merchants;

        internal AppInfoClass(string[] currencies, List<string> merchants)
        {
            _currencies = currencies;
            _merchants = merchants;
        }

        public int GetCurrencyCount() => _currencies.Length;
        public string GetCurrency(int currencyID) => _currencies[currencyID - 1];
        public int GetPaymentMethodCount() => Methods.Length;

        public void GetPaymentMethod(int methodID, ref object aid, ref object name)
        {
            aid = Methods[methodID - 1][0];
            name = Methods[methodID - 1][1];
        }

        public int GetMerchantCount() => _merchants.Count;
        public string GetMerchantName(int merchantID) => _merchants[merchantID - 1];
        /// <summary>The stand-in works online only.</summary>
        public int GetRegisteredForOfflineUsage() => 0;
    }

    public class CancelOrRefundReferenceClass : CancelOrRefundReference
    {
        readonly string _pspReference, _response;

        internal CancelOrRefundReferenceClass(string pspReference, string response)
        {
            _pspReference = pspReference;
            _response = response;
        }

        public string GetPSPReference() => _pspReference;
        public string GetResponse() => _response;
    }

    /// <summary>Options of a tender, by name (e.g. ReceiptHandler, GetAdditionalData, ForcedDecline).</summary>
    public class TenderOption
    {
        internal readonly List<string> Options = new List<string>();

        public void AddOption(string option)
        {
            if (!Options.Contains(option)) Options.Add(option);
        }
    }

    /// <summary>The merchant's and the cardholder's receipt of one tender.</summary>
    public class Receipts
    {
        readonly ResponseHdr _header;
        readonly Receipt _merchant, _cardHolder;
        readonly string _type;

        internal Receipts(Tender tender, string refusal)
        {
            _header = tender.Header("PRINT_RECEIPT", 0, 1);
            _type = tender.ReceiptType;
            _merchant = new Receipt(tender, refusal, "MERCHANT COPY");
            _cardHolder = new Receipt(tender, refusal, "CARDHOLDER COPY");
        }

        public ResponseHdr GetResponseHeader() => _header;
        public Receipt GetMerchantReceipt() => _merchant;
        public Receipt GetCardHolderReceipt() => _cardHolder;
        public string GetReceiptType() => _type;
    }

    public class Receipt
    {
        readonly ReceiptLines _header = new ReceiptLines(), _content = new ReceiptLines(), _footer = new ReceiptLines();

        internal Receipt(Tender t, string refusal, string copy)
        {
            _header.Add(t.Ped.Name ?? "").Add(t.MerchantAccount).Add("Terminal", t.Ped.TerminalId)
                .Add(t.Time.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), t.Time.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
            // This stub builds the receipt text itself from the tender's fields, while the library
            // returns the receipt lines produced for the transaction.
            _content.Add(t.Kind == "GOODS_SERVICES" ? "SALE" : t.Kind == "REFUND" ? "REFUND" : "GIFT CARD LOAD")
                .Add("Card", t.MaskedCard).Add("Payment method", t.CardType).Add("Tender", t.Reference);
            if (t.PspReference != null) _content.Add("PSP reference", t.PspReference).Add("Auth. code", t.AuthCode);
            _content.Add("TOTAL", t.Currency + " " + (t.Amount / 100m).ToString("0.00", CultureInfo.InvariantCulture), "Emphasis");
            if (t.GiftCard) _content.Add("Balance", t.Currency + " " + (t.Lib.GiftBalance(t.Card) / 100m).ToString("0.00", CultureInfo.InvariantCulture));
            _content.Add("Result", refusal == null ? "APPROVED" : "DECLINED", "Emphasis");
            if (refusal != null) _content.Add("Reason", refusal);
            if (t.SignatureChecked && copy == "MERCHANT COPY") _footer.Add("Signature checked");
            _footer.Add(copy).Add("Please retain this receipt");
        }

        public ReceiptLines GetReceiptHeader() => _header;
        public ReceiptLines GetReceiptContent() => _content;
        public ReceiptLines GetReceiptFooter() => _footer;
    }

    /// <summary>Lines 1..GetLineCount() of a receipt part: indent, text, value and style (Normal or Emphasis).</summary>
    public class ReceiptLines
    {
        readonly List<string[]> _lines = new List<string[]>();

        internal ReceiptLines Add(string text, string value = "", string style = "Normal")
        {
            _lines.Add(new[] { text, value, style });
            return this;
        }

        public int GetLineCount() => _lines.Count;

        public void GetReceiptLine(int line, ref object indent, ref object text, ref object value, ref object style)
        {
            var item = _lines[line - 1];
            // The indent is always 0 in this stub, while the library returns each receipt line's
            // own indentation.
            indent = 0;
            text = item[0];
            value = item[1];
            style = item[2];
        }
    }

    /// <summary>A store report: the list (requested reference, maximum, reports 1..n), and each report one stored tender.</summary>
    public class TxStoreReport
    {
        readonly string _requestedReference;
        readonly int _requestedMax;
        readonly List<Tender> _tenders = new List<Tender>();
        readonly Tender _t;

        internal TxStoreReport(string requestedReference, int requestedMax, List<Tender> tenders)
        {
            _requestedReference = requestedReference;
            _requestedMax = requestedMax;
            _tenders = tenders;
        }

        TxStoreReport(Tender tender)
        {
            _t = tender;
        }

        public string GetRequestedTenderReference() => _requestedReference;
        public int GetRequestedMaxTransaction() => _requestedMax;
        public int GetReportCount() => _tenders.Count;
        public TxStoreReport GetReport(int reportId) => new TxStoreReport(_tenders[reportId - 1]);
        public string GetTenderReference() => _t.Reference;
        public string GetState() => _t.State;
        public string GetTimestamp() => _t.Time.ToString("s", CultureInfo.InvariantCulture);
        /// <summary>An approved tender stays to be captured unless it was cancelled.</summary>
        public int GetCapturePending() => _t.PspReference != null && !_t.VoidRequested ? 1 : 0;

        public int GetAmount(ref object currency)
        {
            currency = _t.Currency;
            return _t.Amount;
        }

        public string GetMerchantReference() => _t.MerchantReference;
        public string GetPSPReference() => _t.PspReference ?? "";
        public string GetMaskedPan() => _t.MaskedCard;
        /// <summary>
        /// This stub picks the entry mode from the tender kind alone, while the library reports how
        /// the card was actually read.
        /// </summary>
        public string GetPosEntryMode() => _t.GiftCard ? "KEYED" : "ICC";
        public int GetReceiptCount() => _t.Printed.Count;
        public Receipts GetReceipt(int receiptId) => _t.Printed[receiptId - 1];
        public string GetTransactionType() => _t.Kind;
        public AdditionalData GetAdditionalData() => _t.Header(_t.State).GetAdditionalData();
        public string GetTerminalId() => _t.Ped.TerminalId;
        public string GetAuthCode() => _t.AuthCode ?? "";
        public string GetRefusalReason() => _t.RefusalReason ?? "";
        public string GetResultCode() => _t.State.Substring(0, 1) + _t.State.Substring(1).ToLowerInvariant();
        public FinalResponse ToFinalResponse() => _t.ToFinalResponse();
        public int GetVoidRequested() => _t.VoidRequested ? 1 : 0;
    }
}
