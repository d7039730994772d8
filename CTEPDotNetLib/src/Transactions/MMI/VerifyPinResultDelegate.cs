/*
 * Callback signature that receives a VerifyPinResult after a PIN verification.
 */
namespace CTEPDotNetLib.Transactions.MMI
{
    public delegate void VerifyPinResultDelegate(VerifyPinResult result);
}
