/*
 * Wraps one library tender and turns shared PosHelper callbacks into events for that tender alone.
 * The constructor subscribes four handlers to the PosHelper. Each handler returns early when its
 * event has no subscriber or the callback belongs to another tender, and otherwise converts the
 * library object into a TransactionProgressInfo or AdyenPosReceipts. The public methods forward
 * confirmations, cancellation and gift card calls to the tender and return its int result codes.
 */
using System;
using Adyen;

namespace EFTServer.Comm.Adyen
{
    public class AdyenPosTransaction
    {
        private readonly Tender _tenderObj;
        private PosHelper _posHelper;

        public event Action<TransactionProgressInfo> OnProgress;
        public event Action<TransactionProgressInfo> OnCheckSignature;
        public event Action<TransactionProgressInfo> OnCompleted;
        public event Action<AdyenPosReceipts> OnPrintReceipt;

        public AdyenPosTransaction(Tender tenderObj, PosHelper posHelper)
        {
            _tenderObj = tenderObj;
            _posHelper = posHelper;
            // Several transactions can share one PosHelper, so each handler receives every tender
            // callback and relies on the tender comparison to pick out its own.
            posHelper.TenderProgress += TenderProgressCallback;
            posHelper.TenderCheckSignature += CheckSignatureCallback;
            posHelper.TenderPrintReceipt += TenderPrintReceiptCallback;
            posHelper.TenderFinal += TenderFinalCallback;
        }

        private void CheckSignatureCallback(PedDevice pedobj, Tender tenderobj, ResponseHdr headerObj)
        {
            // As in the other handlers, the event is copied to a local so a concurrent unsubscribe
            // cannot leave a null delegate between the check and the call.
            var actOnCheckSignature = this.OnCheckSignature;
            if (actOnCheckSignature is null) return;
            if (tenderobj != this._tenderObj) return;

            actOnCheckSignature(headerObj.ToProgressInfo());
        }

        private void TenderPrintReceiptCallback(PedDevice pedobj, Tender tenderObj, Receipts receiptsobj)
        {
            var actOnPrintReceipt = this.OnPrintReceipt;
            if (actOnPrintReceipt is null) return;
            if (tenderObj != this._tenderObj) return;

            actOnPrintReceipt(new AdyenPosReceipts(receiptsobj));
        }

        private void TenderFinalCallback(PedDevice pedobj, Tender tenderObj, FinalResponse finalObj)
        {
            var actOnCompleted = this.OnCompleted;
            if (actOnCompleted is null) return;
            if (tenderObj != this._tenderObj) return;

            // GetFinalResult fills both values through ref. Only the refusal reason is passed on,
            // with null turned into an empty string.
            object refusalReason = null, authCode = null;
            finalObj.GetFinalResult(ref authCode, ref refusalReason);
            var refusalReasonToStr = refusalReason != null ? refusalReason.ToString() : "";

            var response = finalObj.GetResponseHeader();
            // Only completion sets RefusalReason; progress and signature events pass none, so
            // theirs stays null.
            actOnCompleted(response.ToProgressInfo(refusalReasonToStr));
        }

        private void TenderProgressCallback(PedDevice pedobj, Tender tenderobj, ResponseHdr headerObj)
        {
            var actOnProgress = this.OnProgress;
            if (actOnProgress is null) return;
            if (tenderobj != this._tenderObj) return;

            actOnProgress(headerObj.ToProgressInfo());
        }

        public string TenderReference => _tenderObj.GetTenderReference();
        private PedDevice TenderPED => _tenderObj.GetTenderPED();

        public int CancelTransaction()
        {
            return _tenderObj.CancelTransaction();
        }

        /// <summary>
        /// The optional strings default to empty and additionalData to null, and all of them go to
        /// the tender in this order.
        /// </summary>
        public int ConfirmAdditionalData(int adjustedAmountValue,
                                         string amountCurrency,
                                         string shopperReference = "",
                                         string shopperEmail = "",
                                         string recurringContract = "",                                       
                                         string recurringContractDetailName = "",
                                         AdditionalData additionalData = null,
                                         string transactionType = "")
        {
            return _tenderObj.ConfirmAdditionalData(adjustedAmountValue, amountCurrency, shopperReference, shopperEmail, recurringContract,recurringContractDetailName, additionalData, transactionType);
        }

        public int ConfirmPrintReceipt(bool printed)
        {
            // true sends 1 and false sends 0.
            return _tenderObj.ConfirmPrintReceipt(printed == true ? 1 : 0);
        }

        /// <summary>
        /// The member values are the ints sent to the library, so renumbering them changes what the
        /// terminal receives.
        /// </summary>
        public enum ConfirmSignatureEnum
        {
            Declined = 0,
            Approved = 1,
            Retry = 2
        }

        public int ConfirmSignature(ConfirmSignatureEnum confirmation, string signatureData = "")
        {
            return _tenderObj.ConfirmSignature((int)confirmation, signatureData);
        }

        public int ConfirmReferral(string authCode, int confirmation)
        {
            return _tenderObj.ConfirmReferral(authCode, confirmation);
        }

        public int CancelGiftCardRedeem()
        {
            return _tenderObj.CancelGiftCardRedeem();
        }

        private int ConfirmAdditionalDataGiftCardRedeem(int adjustedAmountValue,
                                                      string amountCurrency,
                                                      AdditionalData additionalData = null)
        {
            return _tenderObj.ConfirmAdditionalDataGiftCardRedeem(adjustedAmountValue, amountCurrency, additionalData);
        }

        /// <summary>
        /// All card details and mask settings are passed unchanged, and the tender's int result is
        /// returned.
        /// </summary>
        public int GiftCardRedeem(string cardType, string cardNumber, int expiryMonth, int expiryYear, string cardMask, int cardMaskMin, int cardMaskMax, AdditionalData additionalData = null)
        {
            return  _tenderObj.GiftCardRedeem(cardType, cardNumber, expiryMonth, expiryYear ,cardMask, cardMaskMin,cardMaskMax, additionalData);
        }

    }
}
