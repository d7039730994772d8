/*
 * Callback signature that receives a BalanceTerminalConsultationResult when the consultation
 * completes.
 */
namespace CTEPDotNetLib.Transactions.Balance
{
    public delegate void BalanceTerminalConsultationResultDelegate(BalanceTerminalConsultationResult result);
}
