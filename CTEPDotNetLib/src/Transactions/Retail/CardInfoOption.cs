/*
 * Whether a sale follows card recognition: SaleAfterRecognition is 0, NoSaleAfterRecognition is 1.
 */
namespace CTEPDotNetLib.Transactions.Retail
{
    public enum CardInfoOption
    {
        SaleAfterRecognition,
        NoSaleAfterRecognition
    }
}
