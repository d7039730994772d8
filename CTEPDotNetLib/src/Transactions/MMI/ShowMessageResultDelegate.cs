/*
 * Callback signature that receives the ShowMessageResult of a message display.
 */
namespace CTEPDotNetLib.Transactions.MMI
{
    public delegate void ShowMessageResultDelegate(ShowMessageResult result);
}
