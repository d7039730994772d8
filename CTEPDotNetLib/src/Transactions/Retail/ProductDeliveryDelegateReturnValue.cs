/*
 * Answer from a delivery-confirmation callback: Rejected is 0, Accepted is 1.
 */
namespace CTEPDotNetLib.Transactions.Retail
{
    public enum ProductDeliveryDelegateReturnValue
    {
        ProductDeliveryBlockReturnValueRejected = 0,
        ProductDeliveryBlockReturnValueAccepted = 1
    }
}
