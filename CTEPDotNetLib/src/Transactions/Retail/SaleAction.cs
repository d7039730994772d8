/*
 * Kinds of sale request, numbered implicitly 0 to 4, with Unknown last.
 */
namespace CTEPDotNetLib.Transactions.Retail
{
    public enum SaleAction
    {
        Sale,
        Reservation,
        Refund,
        CashAdvance,
        Unknown
    }
}
