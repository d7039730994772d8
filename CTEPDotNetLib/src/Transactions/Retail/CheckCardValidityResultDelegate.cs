/*
 * Callback signature that receives the CheckCardValidityResult of a card validity check.
 */
namespace CTEPDotNetLib.Transactions.Retail
{
    public delegate void CheckCardValidityResultDelegate(CheckCardValidityResult result);
}
