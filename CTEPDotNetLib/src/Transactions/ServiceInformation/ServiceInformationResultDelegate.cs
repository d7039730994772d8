/*
 * Callback signature that receives the ServiceInformationResult of a service information request.
 */
namespace CTEPDotNetLib.Transactions.ServiceInformation
{
    public delegate void ServiceInformationResultDelegate(ServiceInformationResult result);
}
