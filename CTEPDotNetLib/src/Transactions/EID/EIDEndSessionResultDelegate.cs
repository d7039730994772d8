/*
 * Callback signature that receives the EIDEndSessionResult when an EID session closes.
 */
namespace CTEPDotNetLib.Transactions.EID
{
    public delegate void EIDEndSessionResultDelegate(EIDEndSessionResult result);
}
