/*
 * Callback signature that receives the LastTransactionResult of a last-transaction query.
 */
namespace CTEPDotNetLib.Transactions.Retail
{
    public delegate void LastTransactionResultDelegate(LastTransactionResult result);
}
