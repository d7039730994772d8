/*
 * Two certificate kinds, numbered implicitly: Cert_RN is 0 and Cert_03 is 1.
 */
namespace CTEPDotNetLib.Transactions.EID
{
    public enum EIDCertificateType
    {
        Cert_RN,
        Cert_03
    }
}
