/*
 * Callback signature that receives the EIDPictureResult of an EID picture request.
 */
namespace CTEPDotNetLib.Transactions.EID
{
    public delegate void EIDPictureResultDelegate(EIDPictureResult result);
}
