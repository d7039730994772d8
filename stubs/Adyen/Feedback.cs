// Stand-in for the Adyen POS library's feedback interface: the handler types of the events that
// POS raises. Written from the wrapper's use of them (006 PosHelper.cs).
namespace Adyen
{
    public delegate void comFeedback_CancelOrRefundCBEventHandler(CancelOrRefundReference reference, int libResult, int pedResult, int pspResult, string message);
    public delegate void comFeedback_CreateTenderCBEventHandler(Tender tender, int libResult, int pedResult, int pspResult, string message);
    public delegate void comFeedback_ExitLibraryCBEventHandler();
    public delegate void comFeedback_GiftCardBalanceAcquiredEventHandler(PedDevice device, Tender tender, ResponseHdr header);
    public delegate void comFeedback_GiftCardBalanceInquiryCBEventHandler(Tender tender, int libResult, int pedResult, int pspResult, string message);
    public delegate void comFeedback_GiftCardLoadCBEventHandler(Tender tender, int libResult, int pedResult, int pspResult, string message);
    public delegate void comFeedback_InitLibraryCBEventHandler();
    public delegate void comFeedback_LibraryExceptionEventHandler(PedDevice device, FinalResponse response);
    public delegate void comFeedback_LibraryLogEventHandler(ref string context, ref string message);
    public delegate void comFeedback_PedStateChangeEventHandler(PedDevice device, ref string state);
    public delegate void comFeedback_RefundCBEventHandler(PspResult refundResult, int libResult, int pedResult, int pspResult, string message);
    public delegate void comFeedback_RegisterAppCBEventHandler(AppInfo appInfo, int libResult, int pedResult, int pspResult, string message);
    public delegate void comFeedback_RegisterPedCBEventHandler(PedDevice device, int libResult, int pedResult, int pspResult, string message);
    public delegate void comFeedback_ShowScreenCBEventHandler(int screen, int libResult, int pedResult, int pspResult, string message);
    public delegate void comFeedback_TenderAdditionalDataEventHandler(PedDevice device, Tender tender, ResponseHdr header);
    public delegate void comFeedback_TenderCheckSignatureEventHandler(PedDevice device, Tender tender, ResponseHdr header);
    public delegate void comFeedback_TenderDCCEventHandler(PedDevice device, Tender tender, ResponseHdr header);
    public delegate void comFeedback_TenderFinalEventHandler(PedDevice device, Tender tender, FinalResponse response);
    public delegate void comFeedback_TenderPrintReceiptEventHandler(PedDevice device, Tender tender, Receipts receipts);
    public delegate void comFeedback_TenderProgressEventHandler(PedDevice device, Tender tender, ResponseHdr header);
    public delegate void comFeedback_TxStoreReportCBEventHandler(TxStoreReport report, int libResult, int pedResult, int pspResult, string message);

    /// <summary>Result of a referenced refund; this stand-in starts none, so it carries nothing.</summary>
    public class PspResult { }
}
