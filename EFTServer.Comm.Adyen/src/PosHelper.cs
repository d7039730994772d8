/*
 * Wraps a library POS object and re-raises each of its events through a public delegate field of
 * the same name, so callers attach handlers to PosHelper fields rather than to the POS object
 * itself. The constructor subscribes the private On methods to the POS events, and each On method
 * passes its arguments unchanged to the matching field. Request builds on these fields to turn one
 * library call and its later callback into either a single result or an AdyenException. The
 * result-string methods turn the library's numeric codes into text through the same POS object.
 */
using System;
using Adyen;

namespace EFTServer.Comm.Adyen
{
    public class PosHelper
    {
        /// <summary>
        /// Every field starts as an empty delegate, so an On method can invoke it before any
        /// handler is attached; outside code adds its handlers with +=.
        /// </summary>
        public comFeedback_CancelOrRefundCBEventHandler CancelOrRefundCB = delegate { };
        public comFeedback_CreateTenderCBEventHandler CreateTenderCB = delegate { };
        public comFeedback_ExitLibraryCBEventHandler ExitLibraryCB = delegate { };
        public comFeedback_GiftCardBalanceAcquiredEventHandler GiftCardBalanceAcquired = delegate { };
        public comFeedback_GiftCardBalanceInquiryCBEventHandler GiftCardBalanceInquiryCB = delegate { };
        public comFeedback_GiftCardLoadCBEventHandler GiftCardLoadCB = delegate { };
        public comFeedback_InitLibraryCBEventHandler InitLibraryCB = delegate { };
        public comFeedback_LibraryExceptionEventHandler LibraryException = delegate { };
        public comFeedback_LibraryLogEventHandler LibraryLog = delegate { };
        public comFeedback_PedStateChangeEventHandler PedStateChange = delegate { };
        public comFeedback_RefundCBEventHandler RefundCB = delegate { };
        public comFeedback_RegisterAppCBEventHandler RegisterAppCB = delegate { };
        public comFeedback_RegisterPedCBEventHandler RegisterPedCB = delegate { };
        public comFeedback_ShowScreenCBEventHandler ShowScreenCB = delegate { };
        public comFeedback_TenderAdditionalDataEventHandler TenderAdditionalData = delegate { };
        public comFeedback_TenderCheckSignatureEventHandler TenderCheckSignature = delegate { };
        public comFeedback_TenderDCCEventHandler TenderDCC = delegate { };
        public comFeedback_TenderFinalEventHandler TenderFinal = delegate { };
        public comFeedback_TenderPrintReceiptEventHandler TenderPrintReceipt = delegate { };
        /// <summary>
        /// Has the same handler type as TenderPrintReceipt but is fed only by the POS
        /// TenderPrintReceipt2 event.
        /// </summary>
        public comFeedback_TenderPrintReceiptEventHandler TenderPrintReceipt2 = delegate { };
        public comFeedback_TenderProgressEventHandler TenderProgress = delegate { };
        public comFeedback_TxStoreReportCBEventHandler TxStoreReportCB = delegate { };
        /// <summary>
        /// The POS object passed to the constructor; the three result-string methods query it.
        /// </summary>
        private POS _pos;

        /// <summary>
        /// Attaches each On method to the library event of the same name.
        /// </summary>
        public PosHelper(POS pos)
        {
            _pos = pos;
            pos.CancelOrRefundCB += OnCancelOrRefundCB;
            pos.CreateTenderCB += OnCreateTenderCB;
            pos.ExitLibraryCB += OnExitLibraryCB;
            pos.GiftCardBalanceAcquired += OnGiftCardBalanceAcquired;
            pos.GiftCardBalanceInquiryCB += OnGiftCardBalanceInquiryCB;
            pos.GiftCardLoadCB += OnGiftCardLoadCB;
            pos.InitLibraryCB += OnInitLibraryCB;
            pos.LibraryException += OnLibraryException;
            pos.LibraryLog += OnLibraryLog;
            pos.PedStateChange += OnPedStateChange;
            pos.RefundCB += OnRefundCB;
            pos.RegisterAppCB += OnRegisterAppCB;
            pos.RegisterPedCB += OnRegisterPedCB;
            pos.ShowScreenCB += OnShowScreenCB;
            pos.TenderAdditionalData += OnTenderAdditionalData;
            pos.TenderCheckSignature += OnTenderCheckSignature;
            pos.TenderDCC += OnTenderDCC;
            pos.TenderFinal += OnTenderFinal;
            pos.TenderPrintReceipt += OnTenderPrintReceipt;
            pos.TenderPrintReceipt2 += OnTenderPrintReceipt2;
            pos.TenderProgress += OnTenderProgress;
            pos.TxStoreReportCB += OnTxStoreReportCB;
        }

        /// <summary>
        /// Makes a library request whose answer comes by callback: subscribe attaches a handler to
        /// the callback field and returns how to detach it. The first answer goes to callback,
        /// converted by toResult when all three result codes are 0, else as an AdyenException; a
        /// request the library refuses at once goes there as an AdyenException too.
        /// </summary>
        internal void Request<TCom, T>(Func<int> call, Func<Action<TCom, int, int, int, string>, Action> subscribe, Func<TCom, string, T> toResult, Action<T, AdyenException> callback)
        {
            // Declared before it is assigned so the handler can refer to it; the handler can only
            // run once call starts, and by then subscribe has returned and this variable holds the
            // detach action.
            Action unsubscribe = null;
            // The handler detaches itself before reporting, so only the first answer on that field
            // reaches callback; any answer on the field ends this request, whichever call it came
            // from.
            unsubscribe = subscribe((obj, libResult, pedResult, pspResult, message) =>
            {
                unsubscribe();
                // Example: libResult 0, pedResult 0 and pspResult 3 lead to callback(default(T),
                // AdyenException) carrying the message and all three codes; toResult runs only
                // when all three codes are 0.
                if (libResult == 0 && pedResult == 0 && pspResult == 0) callback(toResult(obj, message), null);
                else callback(default(T), new AdyenException(message, pedResult, pspResult, libResult, this));
            });
            // The handler is subscribed before the call is made, so an answer raised during or
            // just after the call is still caught.
            var result = call();
            // A non-zero return is treated as a refusal: the handler is detached so that a later
            // answer is not reported as well, and callback receives the library's text for the
            // code, with PED and PSP codes of 0.
            if (result != 0)
            {
                unsubscribe();
                callback(default(T), new AdyenException(GetLIBresultStr(result), 0, 0, result, this));
            }
        }

        /// <summary>
        /// Turns a library result code into text through the POS object; Request uses it to
        /// describe refusals, and the PED and PSP variants below do the same for their own codes.
        /// </summary>
        public string GetLIBresultStr(int result)
        {
            return _pos.GetLIBresultStr(result);
        }

        public string GetPEDresultStr(int result)
        {
            return _pos.GetPEDresultStr(result);
        }

        public string GetPSPresultStr(int result)
        {
            return _pos.GetPSPresultStr(result);
        }

        /// <summary>
        /// Each On method below passes its arguments unchanged to the field of the same name, which
        /// calls every handler attached there in turn.
        /// </summary>
        private void OnCancelOrRefundCB(CancelOrRefundReference reference, int libResult, int pedResult, int pspResult, string message)
        {
            CancelOrRefundCB(reference, libResult, pedResult, pspResult, message);
        }

        private void OnCreateTenderCB(Tender tender, int libResult, int pedResult, int pspResult, string message)
        {
            CreateTenderCB(tender, libResult, pedResult, pspResult, message);
        }

        private void OnExitLibraryCB()
        {
            ExitLibraryCB();
        }

        private void OnGiftCardBalanceAcquired(PedDevice device, Tender tender, ResponseHdr header)
        {
            GiftCardBalanceAcquired(device, tender, header);
        }

        private void OnGiftCardBalanceInquiryCB(Tender tender, int libResult, int pedResult, int pspResult, string message)
        {
            GiftCardBalanceInquiryCB(tender, libResult, pedResult, pspResult, message);
        }

        private void OnGiftCardLoadCB(Tender tender, int libResult, int pedResult, int pspResult, string message)
        {
            GiftCardLoadCB(tender, libResult, pedResult, pspResult, message);
        }

        private void OnInitLibraryCB()
        {
            InitLibraryCB();
        }

        private void OnLibraryException(PedDevice device, FinalResponse response)
        {
            LibraryException(device, response);
        }

        /// <summary>
        /// Both strings are passed by ref, so if a handler changes them, the new values reach the
        /// code that raised the event; PedStateChange below treats state the same way.
        /// </summary>
        private void OnLibraryLog(ref string context, ref string message)
        {
            LibraryLog(ref context, ref message);
        }

        private void OnPedStateChange(PedDevice device, ref string state)
        {
            PedStateChange(device, ref state);
        }

        private void OnRefundCB(PspResult refundResult, int libResult, int pedResult, int pspResult, string message)
        {
            RefundCB(refundResult, libResult, pedResult, pspResult, message);
        }

        private void OnRegisterAppCB(AppInfo appInfo, int libResult, int pedResult, int pspResult, string message)
        {
            RegisterAppCB(appInfo, libResult, pedResult, pspResult, message);
        }

        private void OnRegisterPedCB(PedDevice device, int libResult, int pedResult, int pspResult, string message)
        {
            RegisterPedCB(device, libResult, pedResult, pspResult, message);
        }

        private void OnShowScreenCB(int screen, int libResult, int pedResult, int pspResult, string message)
        {
            ShowScreenCB(screen, libResult, pedResult, pspResult, message);
        }

        private void OnTenderAdditionalData(PedDevice device, Tender tender, ResponseHdr header)
        {
            TenderAdditionalData(device, tender, header);
        }

        private void OnTenderCheckSignature(PedDevice device, Tender tender, ResponseHdr header)
        {
            TenderCheckSignature(device, tender, header);
        }

        private void OnTenderDCC(PedDevice device, Tender tender, ResponseHdr header)
        {
            TenderDCC(device, tender, header);
        }

        private void OnTenderFinal(PedDevice device, Tender tender, FinalResponse response)
        {
            TenderFinal(device, tender, response);
        }

        private void OnTenderPrintReceipt(PedDevice device, Tender tender, Receipts receipts)
        {
            TenderPrintReceipt(device, tender, receipts);
        }

        private void OnTenderPrintReceipt2(PedDevice device, Tender tender, Receipts receipts)
        {
            TenderPrintReceipt2(device, tender, receipts);
        }

        private void OnTenderProgress(PedDevice device, Tender tender, ResponseHdr header)
        {
            TenderProgress(device, tender, header);
        }

        private void OnTxStoreReportCB(TxStoreReport report, int libResult, int pedResult, int pspResult, string message)
        {
            TxStoreReportCB(report, libResult, pedResult, pspResult, message);
        }
    }
}
