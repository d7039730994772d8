/*
 * Callback signature that receives the EIDCertificateResult of a certificate request.
 */
namespace CTEPDotNetLib.Transactions.EID
{
    public delegate void EIDCertificateResultDelegate(EIDCertificateResult result);
}
