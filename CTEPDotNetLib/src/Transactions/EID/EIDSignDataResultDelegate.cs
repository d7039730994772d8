/*
 * Callback signature that receives the EIDSignDataResult of a data signing request.
 */
namespace CTEPDotNetLib.Transactions.EID
{
    public delegate void EIDSignDataResultDelegate(EIDSignDataResult result);
}
