/*
 * Receives the SaleResult and returns a ProductDeliveryDelegateReturnValue saying whether product
 * delivery is accepted or rejected.
 */
namespace CTEPDotNetLib.Transactions.Retail
{
    public delegate ProductDeliveryDelegateReturnValue SaleWithDeliveryConfirmationResultDelegate(SaleResult result);
}
