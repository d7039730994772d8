/*
 * Callback signature for the PIN-verification flow. It receives a VerifyPinResult.
 */
namespace CTEPDotNetLib.Transactions.MMI
{
    public delegate void VerifyPinFlowResultDelegate(VerifyPinResult result);
}
