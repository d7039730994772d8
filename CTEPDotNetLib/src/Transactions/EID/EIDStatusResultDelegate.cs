/*
 * Callback signature that receives the EIDStatusResult of an EID status query.
 */
namespace CTEPDotNetLib.Transactions.EID
{
    public delegate void EIDStatusResultDelegate(EIDStatusResult result);
}
