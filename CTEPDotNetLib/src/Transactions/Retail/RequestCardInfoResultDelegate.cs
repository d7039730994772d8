/*
 * Callback signature that receives the RequestCardInfoResult of a card information request.
 */
namespace CTEPDotNetLib.Transactions.Retail
{
    public delegate void RequestCardInfoResultDelegate(RequestCardInfoResult result);
}
