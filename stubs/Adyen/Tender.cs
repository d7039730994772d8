// Stand-in for the Adyen POS library's Tender: one transaction on the stand-in PED, answered from
// the request itself. Rules (amounts in minor units, e.g. cents):
// - an amount ending in 13 (12.13, 0.13 ...) is declined ("Refused"), as is the ForcedDecline option;
// - a card payment or refund ending in 50 asks the host to check the signature (TenderCheckSignature;
//   ConfirmSignature 1 approves, 0 declines, 2 asks again);
// - the shopper "presents a card" 0.4 s after the tender starts; before that the host may hand in a
//   gift card (GiftCardRedeem), which pays from that card's balance (declined when too low);
// - loads and balance inquiries go to the payment service, which answers after 0.4 s too;
// - a gift-card load adds to the card's balance, a balance inquiry reports it ("balanceValue");
// - with the GetAdditionalData option the PED waits for ConfirmAdditionalData (it may change the amount);
// - with the ReceiptHandler option the host gets the receipts (TenderPrintReceipt) and the PED waits
//   for ConfirmPrintReceipt before the final result; without an answer for 60 s the tender ends in ERROR.
// Approved tenders get a PSP reference and an authorisation code. Every callback comes from the
// tender's own background thread, in order.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Adyen
{
    public class Tender
    {
        internal readonly PedDevice Ped;
        internal readonly POS Lib;
        internal readonly string Kind, MerchantAccount, Currency, MerchantReference;
        internal readonly List<string> Options;
        internal readonly DateTime Time = DateTime.Now;
        internal readonly List<Receipts> Printed = new List<Receipts>();
        internal string Reference, CardType, Card, State = "INITIAL", PspReference, AuthCode, RefusalReason;
        internal int Amount;
        internal bool GiftCard, SignatureChecked, VoidRequested;
        readonly Dictionary<string, string> _data;
        readonly object _gate = new object();
        string _question;
        bool _cancelled, _decided, _printed;
        int _signature;

        internal Tender(PedDevice ped, string kind, string merchantAccount, int amount, string currency, string merchantReference,
            TenderOption options, AdditionalData additionalData, string cardType = null, string card = null)
        {
            Ped = ped;
            Lib = ped.Lib;
            Kind = kind;
            MerchantAccount = merchantAccount;
            Amount = amount;
            Currency = currency;
            MerchantReference = merchantReference ?? "";
            Options = options?.Options ?? new List<string>();
            _data = AdditionalDataClass.Read(additionalData);
            CardType = cardType ?? "card";
            Card = card;
            GiftCard = card != null;
            // Loads and balance inquiries cannot be cancelled once started.
            _decided = GiftCard;
        }

        internal string ReceiptType => Kind == "GOODS_SERVICES" ? "Payment" : Kind == "REFUND" ? "Refund" : "GiftCard";
        internal string MaskedCard => Card == null ? "" : "**** " + (Card.Length > 4 ? Card.Substring(Card.Length - 4) : Card);

        public string GetTenderReference() => Reference;
        public PedDevice GetTenderPED() => Ped;

        /// <summary>Possible until the tender's outcome is decided.</summary>
        public int CancelTransaction()
        {
            lock (_gate)
            {
                if (_decided) return POS.NotInProgress;
                _cancelled = true;
                Monitor.PulseAll(_gate);
                return POS.OK;
            }
        }

        public int ConfirmAdditionalData(int adjustedAmountValue, string amountCurrency, string shopperReference, string shopperEmail,
            string recurringContract, string recurringContractDetailName, AdditionalData additionalData, string transactionType)
        {
            if (adjustedAmountValue <= 0 || amountCurrency != Currency) return POS.InvalidParameter;
            return Answer("ADDITIONAL_DATA", () =>
            {
                Amount = adjustedAmountValue;
                foreach (var item in AdditionalDataClass.Read(additionalData)) _data[item.Key] = item.Value;
            });
        }

        public int ConfirmPrintReceipt(int printed) => Answer("RECEIPT", () => _printed = printed == 1);

        public int ConfirmSignature(int confirmation, string signatureData)
        {
            if (confirmation < 0 || confirmation > 2) return POS.InvalidParameter;
            return Answer("SIGNATURE", () => _signature = confirmation);
        }

        /// <summary>The stand-in PED never refers a card to its issuer, so it never waits for this.</summary>
        public int ConfirmReferral(string authCode, int confirmation) => POS.NotWaiting;

        public int CancelGiftCardRedeem() => GiftCard ? CancelTransaction() : POS.NotWaiting;

        public int ConfirmAdditionalDataGiftCardRedeem(int adjustedAmountValue, string amountCurrency, AdditionalData additionalData)
        {
            return GiftCard ? ConfirmAdditionalData(adjustedAmountValue, amountCurrency, "", "", "", "", additionalData, "") : POS.NotWaiting;
        }

        /// <summary>Pays the tender with a gift card instead of the card the shopper would present.</summary>
        public int GiftCardRedeem(string cardType, string cardNumber, int expiryMonth, int expiryYear, string cardMask, int cardMaskMin, int cardMaskMax, AdditionalData additionalData)
        {
            if (string.IsNullOrEmpty(cardNumber)) return POS.InvalidParameter;
            return Answer("CARD", () =>
            {
                Card = cardNumber;
                CardType = string.IsNullOrEmpty(cardType) ? "giftcard" : cardType;
                GiftCard = true;
                foreach (var item in AdditionalDataClass.Read(additionalData)) _data[item.Key] = item.Value;
            });
        }

        /// <summary>The PED's side of the tender, on the tender's own thread.</summary>
        internal void Run()
        {
            Progress(Header("TENDER_CREATED"));
            if (GiftCard) Thread.Sleep(POS.ShopperMs);
            string refusal;
            if (Kind == "GIFTCARD_LOAD")
            {
                Progress(Header("LOAD_STARTED"));
                refusal = Refusal();
                if (refusal == null && Lib.MoveGiftBalance(Card, Amount)) Progress(Header("LOAD_COMPLETED"));
            }
            else if (Kind == "BALANCE_INQUIRY")
            {
                Progress(Header("BALANCE_QUERY_STARTED"));
                var header = Header("BALANCE_QUERY_ACQUIRED");
                Lib.RaiseBalanceAcquired(this, header);
                Progress(header);
                Progress(Header("BALANCE_QUERY_COMPLETED"));
                Finish("APPROVED", "");
                return;
            }
            else
            {
                Ask("CARD", POS.ShopperMs, null);
                if (_cancelled)
                {
                    Finish("CANCELLED", "Cancelled");
                    return;
                }
                if (Card == null) Card = "4" + Reference.PadLeft(15, '0');
                Progress(Header(GiftCard ? "CARD_DETAILS_PROVIDED" : "CARD_INSERTED"));
                if (Options.Contains("GetAdditionalData"))
                {
                    var header = Header("ADDITIONAL_DATA_AVAILABLE");
                    if (!Ask("ADDITIONAL_DATA", POS.HostMs, () =>
                        {
                            Lib.RaiseAdditionalData(this, header);
                            Progress(header);
                        }))
                    {
                        Finish("ERROR", "No answer from the host");
                        return;
                    }
                }
                Progress(Header("PROCESSING_TENDER"));
                refusal = Refusal();
                if (refusal == null && !GiftCard && Amount % 100 == 50 && !SignatureApproved()) refusal = "Signature declined";
                lock (_gate) _decided = !_cancelled;
                if (_cancelled)
                {
                    Finish("CANCELLED", "Cancelled");
                    return;
                }
                if (refusal == null && GiftCard && !Lib.MoveGiftBalance(Card, Kind == "REFUND" ? Amount : -Amount)) refusal = "Insufficient balance";
            }
            if (refusal == null)
            {
                PspReference = Lib.NextPspReference();
                AuthCode = PspReference.Substring(PspReference.Length - 6);
            }
            if (Options.Contains("ReceiptHandler"))
            {
                var receipts = new Receipts(this, refusal);
                Printed.Add(receipts);
                if (!Ask("RECEIPT", POS.HostMs, () => Lib.RaisePrintReceipt(this, receipts)))
                {
                    Finish("ERROR", "No answer from the host");
                    return;
                }
                if (_printed) Progress(Header("RECEIPT_PRINTED"));
            }
            Finish(refusal == null ? "APPROVED" : "DECLINED", refusal ?? "");
        }

        string Refusal() => Amount % 100 == 13 ? "Refused" : Options.Contains("ForcedDecline") ? "Forced decline" : null;

        bool SignatureApproved()
        {
            while (true)
            {
                if (!Ask("SIGNATURE", POS.HostMs, () => Lib.RaiseCheckSignature(this, Header("CHECK_SIGNATURE", 1))) || _cancelled) return false;
                if (_signature == 2) continue;
                SignatureChecked = _signature == 1;
                if (SignatureChecked) Progress(Header("SIGNATURE_CHECKED"));
                return SignatureChecked;
            }
        }

        /// <summary>
        /// Raises the callback that asks the host (the PED already waits, so the host may answer
        /// from inside it) and waits for the answer; true when it came or the tender was cancelled.
        /// </summary>
        bool Ask(string question, int ms, Action raise)
        {
            lock (_gate)
            {
                if (_cancelled) return true;
                _question = question;
            }
            raise?.Invoke();
            lock (_gate)
            {
                if (_question != null && !_cancelled) Monitor.Wait(_gate, ms);
                var answered = _question == null || _cancelled;
                _question = null;
                return answered;
            }
        }

        int Answer(string question, Action apply)
        {
            lock (_gate)
            {
                if (_question != question) return POS.NotWaiting;
                _question = null;
                apply();
                Monitor.PulseAll(_gate);
                return POS.OK;
            }
        }

        void Progress(ResponseHdr header)
        {
            State = header.State;
            Lib.RaiseProgress(this, header);
        }

        void Finish(string state, string refusal)
        {
            lock (_gate) _decided = true;
            State = state;
            RefusalReason = refusal;
            Lib.Log(state == "APPROVED" ? 'I' : 'W', "TenderFinal", $"{Reference} {state} {refusal}");
            Ped.Finished(this);
            Lib.RaiseFinal(this, ToFinalResponse());
        }

        internal FinalResponse ToFinalResponse() => new FinalResponseClass(Header(State), AuthCode, RefusalReason);

        /// <summary>The header the PED sends: the state and the tender's data as additional data.</summary>
        internal ResponseHdr Header(string state, int hasSignature = 0, int hasReceipt = 0)
        {
            Dictionary<string, string> data;
            lock (_gate) data = new Dictionary<string, string>(_data);
            data["tenderReference"] = Reference;
            data["merchantReference"] = MerchantReference;
            data["transactionType"] = Kind;
            data["amountValue"] = Amount.ToString();
            data["amountCurrency"] = Currency;
            data["paymentMethod"] = CardType;
            if (Card != null) data["cardSummary"] = MaskedCard;
            if (PspReference != null)
            {
                data["pspReference"] = PspReference;
                data["authCode"] = AuthCode;
            }
            if (GiftCard) data["balanceValue"] = Lib.GiftBalance(Card).ToString();
            return new ResponseHdr(state, hasSignature, hasReceipt, hasReceipt == 1 ? ReceiptType : "", data);
        }
    }
}
