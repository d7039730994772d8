/*
 * Callback signature that receives the EIDStartSessionResult when an EID session opens.
 */
namespace CTEPDotNetLib.Transactions.EID
{
    public delegate void EIDStartSessionResultDelegate(EIDStartSessionResult result);
}
