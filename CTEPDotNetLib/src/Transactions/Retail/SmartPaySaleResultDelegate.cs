/*
 * Callback signature that receives the SaleResult of a SmartPay sale.
 */
namespace CTEPDotNetLib.Transactions.Retail
{
    public delegate void SmartPaySaleResultDelegate(SaleResult result);
}
