/*
 * Callback signature that receives the CancelRetailResult of a retail cancellation.
 */
namespace CTEPDotNetLib.Transactions.Retail
{
    public delegate void CancelRetailResultDelegate(CancelRetailResult result);
}
