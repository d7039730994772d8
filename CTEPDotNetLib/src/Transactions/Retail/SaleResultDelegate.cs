/*
 * Callback signature that receives the SaleResult of an ordinary sale.
 */
namespace CTEPDotNetLib.Transactions.Retail
{
    public delegate void SaleResultDelegate(SaleResult result);
}
