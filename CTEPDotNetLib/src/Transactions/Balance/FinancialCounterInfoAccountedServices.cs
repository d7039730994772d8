/*
 * Service kinds that a financial counter accounts for. The members take the implicit values 0 to 8
 * in the order they are declared.
 */
namespace CTEPDotNetLib.Transactions.Balance
{
    public enum FinancialCounterInfoAccountedServices
    {
        saleService,
        cacheAdvanceService,
        reservationService,
        saleAfterReservationService,
        cardValidityCheckService,
        refundService,
        deferredSaleService,
        extraOnSaleService,
        cancellationService
    }
}
