/*
 * A single action request, ParameterisationSession, with the implicit value 0.
 */
namespace CTEPDotNetLib.Transactions.ServiceInformation
{
    public enum ServiceInformationActionRequest
    {
        ParameterisationSession
    }
}
