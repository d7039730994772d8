/*
 * Exposes a transaction store report from the library. The same class serves both the report list
 * and each entry in it: GetReportCount and GetReport walk the entries, each wrapped in a new
 * AdyenStoreReport that shares this PosHelper. The other getters read a single entry's fields,
 * such as references, state, amount, receipts and result. Every getter reads through to the
 * library object on each call, and nothing is cached.
 */
using Adyen;

namespace EFTServer.Comm.Adyen
{
    public class AdyenStoreReport
    {
        private readonly TxStoreReport _reportObj;
        /// <summary>
        /// Used only to hand on to the child reports that GetReport builds.
        /// </summary>
        private readonly PosHelper _posHelper;

        public AdyenStoreReport(TxStoreReport reportObj, PosHelper posHelper)
        {
            _reportObj = reportObj;
            _posHelper = posHelper;
        }

        public string GetRequestedTenderReference()
        {
            return _reportObj.GetRequestedTenderReference();
        }

        public int GetRequestedMaxTransaction()
        {
            return _reportObj.GetRequestedMaxTransaction();
        }

        public int GetReportCount()
        {
            return _reportObj.GetReportCount();
        }

        public AdyenStoreReport GetReport(int reportId)
        {
            // Each call makes a new wrapper around the child report the library returns for that
            // id.
            return new AdyenStoreReport(_reportObj.GetReport(reportId), _posHelper);
        }

        public string GetTenderReference()
        {
            return _reportObj.GetTenderReference();
        }

        public string GetState()
        {
            return _reportObj.GetState();
        }

        public string GetTimestamp()
        {
            return _reportObj.GetTimestamp();
        }

        public int GetCapturePending()
        {
            return _reportObj.GetCapturePending();
        }

        public int GetAmount(ref object currency)
        {
            // Returns the amount value and hands the currency back through the ref argument.
            return _reportObj.GetAmount(ref currency);
        }

        public string GetMerchantReference()
        {
            return _reportObj.GetMerchantReference();
        }

        public string GetPSPReference()
        {
            return _reportObj.GetPSPReference();
        }

        public string GetMaskedPan()
        {
            return _reportObj.GetMaskedPan();
        }

        public string GetPosEntryMode()
        {
            return _reportObj.GetPosEntryMode();
        }

        public int GetReceiptCount()
        {
            return _reportObj.GetReceiptCount();
        }

        public AdyenPosReceipts GetReceipt(int receiptId)
        {
            // Each call builds a new AdyenPosReceipts around the receipt the library returns for
            // that id.
            return new AdyenPosReceipts(_reportObj.GetReceipt(receiptId));
        }

        public string GetTransactionType()
        {
            return _reportObj.GetTransactionType();
        }

        public AdditionalData GetAdditionalData()
        {
            return _reportObj.GetAdditionalData();
        }

        public string GetTerminalId()
        {
            return _reportObj.GetTerminalId();
        }

        public string GetAuthCode()
        {
            return _reportObj.GetAuthCode();
        }

        public string GetRefusalReason()
        {
            return _reportObj.GetRefusalReason();
        }

        public string GetResultCode()
        {
            return _reportObj.GetResultCode();
        }

        public FinalResponse ToFinalResponse()
        {
            // Returns the library's own FinalResponse object rather than a wrapper type.
            return _reportObj.ToFinalResponse();
        }

        public int GetVoidRequested()
        {
            return _reportObj.GetVoidRequested();
        }
    }
}
