
/*
 * Declares the scan categories and the delegate signature for barcode-scanned event handlers.
 */
namespace CheckoutCore.Hardware.Implementations
{
    public enum ScanType
    {
        Article,
        CustomerIdentify,
        AccountIdentify
    }

    public delegate void BarcodeScannedEventHandler(object Sender, BarcodeScannedEventArgs Args);
}
