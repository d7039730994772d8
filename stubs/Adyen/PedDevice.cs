// Stand-in for the Adyen POS library's PedDevice: a payment terminal (PED) registered with the
// library. It runs one tender at a time (see Tender for how a tender is answered) and keeps every
// tender it ran, for the store report and for cancel/refund.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Adyen
{
    public class PedDevice
    {
        internal readonly POS Lib;
        internal readonly string Address, Name, Store;
        readonly int _reference;
        string _state = "Reserved";
        Tender _current;
        int _screens;
        readonly List<Tender> _tenders = new List<Tender>();

        internal PedDevice(POS lib, string address, string name, string store, int reference)
        {
            Lib = lib;
            Address = address;
            Name = name;
            Store = store;
            _reference = reference;
        }

        internal string Serial => (100000000 + _reference).ToString();
        internal string TerminalId => "PED-" + Serial;

        public string GetDeviceState() => _state;
        public int GetUniquePEDreference() => _reference;
        /// <summary>The stand-in PED runs on mains power.</summary>
        public int GetBatteryPercentage() => 100;
        public int GetTimestamp() => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        public string GetDeviceAddress() => Address;
        public string GetDeviceName() => Name;
        public TenderOption CreateTenderOptionObj() => new TenderOption();
        public AdditionalData CreateAdditionalDataObj() => new AdditionalDataClass();

        public AdditionalData GetTerminalAdditionalData()
        {
            return new AdditionalDataClass().Add("terminalId", TerminalId).Add("deviceName", Name).Add("store", Store ?? "");
        }

        /// <summary>
        /// This stub fills every field from fixed text or the serial derived from the PED
        /// reference, while the library reads these details from the connected terminal.
        /// </summary>
        public void GetTerminalInfo(ref object id, ref object brand, ref object type, ref object snr, ref object hw, ref object os, ref object api)
        {
            id = TerminalId;
            brand = "Stand-in";
            type = "PED";
            snr = Serial;
            hw = os = api = "1";
        }

        /// <summary>Writes the state of the tender named by tenderReference back into it.</summary>
        public int GetTenderState(ref object tenderReference)
        {
            var reference = tenderReference as string;
            var tender = Stored().FirstOrDefault(t => t.Reference == reference);
            if (tender == null) return POS.UnknownReference;
            tenderReference = tender.State;
            return POS.OK;
        }

        /// <summary>Announces the PED's state again; one connection attempt always reaches the stand-in.</summary>
        public int RefreshPED(int retries)
        {
            if (!Lib.Initialised) return POS.NotInitialised;
            POS.Later(() => Lib.RaisePedState(this, _state));
            return POS.OK;
        }

        /// <summary>Shows a screen given as base64 XML; ShowScreenCB follows with the screen's number.</summary>
        public int ShowScreen(string merchantAccount, string screenName, string formatB64XML)
        {
            if (!Lib.Initialised) return POS.NotInitialised;
            try { Convert.FromBase64String(formatB64XML ?? ""); }
            catch (FormatException) { return POS.InvalidParameter; }
            if (!Lib.Merchants().Contains(merchantAccount) || string.IsNullOrEmpty(screenName)) return POS.InvalidParameter;
            var screen = ++_screens;
            POS.Later(() => Lib.RaiseShowScreen(screen));
            return POS.OK;
        }

        /// <summary>
        /// This stub ignores orderRef, shopperReference, shopperEmail and both recurring-contract
        /// arguments, while the library sends them with the payment request.
        /// </summary>
        public int CreateTender(string merchantAccount, int amountValue, string amountCurrency, string transactionType, string merchantReference, string orderRef,
            TenderOption options, string shopperReference, string shopperEmail, string recurringContract, string recurringContractDetail, AdditionalData additionalData)
        {
            if (transactionType != "GOODS_SERVICES" && transactionType != "REFUND" || amountValue <= 0) return POS.InvalidParameter;
            return Start(new Tender(this, transactionType, merchantAccount, amountValue, amountCurrency, merchantReference, options, additionalData), 0);
        }

        public SpecialTenderRequest CreateSpecialTenderRequest(string merchantAccount, int amountValue, string amountCurrency, string transactionType,
            string paymentMethodType, string merchantRef, int handleReceipt)
        {
            return new SpecialTenderRequest(merchantAccount, amountValue, amountCurrency, transactionType, paymentMethodType, merchantRef, handleReceipt);
        }

        /// <summary>A tender paid with the given payment method; with handleReceipt 1 the host prints the receipts.</summary>
        public int CreateSpecialTender(SpecialTenderRequest request)
        {
            if (request.TransactionType != "GOODS_SERVICES" && request.TransactionType != "REFUND" || request.AmountValue <= 0) return POS.InvalidParameter;
            var options = new TenderOption();
            if (request.HandleReceipt == 1) options.AddOption("ReceiptHandler");
            return Start(new Tender(this, request.TransactionType, request.MerchantAccount, request.AmountValue, request.AmountCurrency, request.MerchantReference,
                options, null, request.PaymentMethodType), 0);
        }

        public int GiftCardLoad(string merchantAccount, int amountValue, string amountCurrency, string reference, string cardType, string cardNumber,
            int expiryMonth, int expiryYear, string cardMask, int cardMaskMin, int cardMaskMax, TenderOption options)
        {
            if (string.IsNullOrEmpty(cardNumber) || amountValue <= 0) return POS.InvalidParameter;
            return Start(new Tender(this, "GIFTCARD_LOAD", merchantAccount, amountValue, amountCurrency, reference, options, null, cardType, cardNumber), 1);
        }

        public int GiftCardBalanceInquiry(string merchantAccount, int amountValue, string amountCurrency, string reference, string cardType, string cardNumber,
            int expiryMonth, int expiryYear, string cardMask, int cardMaskMin, int cardMaskMax, TenderOption options)
        {
            if (string.IsNullOrEmpty(cardNumber)) return POS.InvalidParameter;
            return Start(new Tender(this, "BALANCE_INQUIRY", merchantAccount, 0, amountCurrency, reference, options, null, cardType, cardNumber), 2);
        }

        /// <summary>Reports the tender named by tenderReference, or else the last maxTransaction tenders, newest first.</summary>
        public int GetTxStoreReport(string tenderReference, int maxTransaction)
        {
            if (!Lib.Initialised) return POS.NotInitialised;
            if (string.IsNullOrEmpty(tenderReference) && maxTransaction < 1) return POS.InvalidParameter;
            POS.Later(() =>
            {
                var tenders = Stored().AsEnumerable().Reverse();
                tenders = string.IsNullOrEmpty(tenderReference) ? tenders.Take(maxTransaction) : tenders.Where(t => t.Reference == tenderReference);
                Lib.RaiseStoreReport(new TxStoreReport(tenderReference ?? "", maxTransaction, tenders.ToList()));
            });
            return POS.OK;
        }

        /// <summary>kind: 0 a payment or refund, 1 a gift-card load, 2 a balance inquiry (which creation callback follows).</summary>
        int Start(Tender tender, int kind)
        {
            if (!Lib.Initialised) return POS.NotInitialised;
            if (!Lib.Merchants().Contains(tender.MerchantAccount)) return POS.NotRegistered;
            if (Array.IndexOf(POS.Currencies, tender.Currency) < 0) return POS.InvalidParameter;
            lock (_tenders)
            {
                if (_current != null) return POS.Busy;
                _current = tender;
                _tenders.Add(tender);
                tender.Reference = Serial + _tenders.Count.ToString("D5");
            }
            Lib.Log('I', "CreateTender", $"{tender.Reference} {tender.Kind} {tender.Amount} {tender.Currency}");
            POS.Later(() =>
            {
                Lib.RaiseCreated(tender, kind);
                SetState("Busy");
                tender.Run();
            });
            return POS.OK;
        }

        /// <summary>Called by the tender just before its final result: the PED takes the next tender.</summary>
        internal void Finished(Tender tender)
        {
            lock (_tenders) if (_current == tender) _current = null;
            SetState("Ready");
        }

        internal void SetState(string state)
        {
            _state = state;
            Lib.RaisePedState(this, state);
        }

        internal List<Tender> Stored()
        {
            lock (_tenders) return _tenders.ToList();
        }
    }

    /// <summary>The request CreateSpecialTender takes.</summary>
    public class SpecialTenderRequest
    {
        internal readonly string MerchantAccount, AmountCurrency, TransactionType, PaymentMethodType, MerchantReference;
        internal readonly int AmountValue, HandleReceipt;

        internal SpecialTenderRequest(string merchantAccount, int amountValue, string amountCurrency, string transactionType, string paymentMethodType, string merchantReference, int handleReceipt)
        {
            MerchantAccount = merchantAccount;
            AmountValue = amountValue;
            AmountCurrency = amountCurrency;
            TransactionType = transactionType;
            PaymentMethodType = paymentMethodType;
            MerchantReference = merchantReference;
            HandleReceipt = handleReceipt;
        }
    }
}
