/*
 * Callback signature that receives the EIDDataResult of an EID data read.
 */
namespace CTEPDotNetLib.Transactions.EID
{
    public delegate void EIDDataResultDelegate(EIDDataResult result);
}
