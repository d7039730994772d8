/*
 * Follow-up actions on an earlier sale, reservation or cash advance, numbered implicitly 0 to 7,
 * with Unknown last at 7.
 */
namespace CTEPDotNetLib.Transactions.Retail
{
    public enum AuthorizedSaleAction
    {
        SaleAfterVoiceReferral,
        SaleAfterReservation,
        CashAdvanceAfterVoiceReferral,
        CancelSale,
        CancelReservation,
        CancelSaleAfterReservation,
        CancelCashAdvance,
        Unknown
    }
}
