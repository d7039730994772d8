/*
 * Two transaction kinds; GoodsServices is 0, so it is the default value.
 */
namespace EFTServer.Comm.Adyen
{
    public enum TransactionTypeEnum
    {
        GoodsServices,
        Refund
    }
}
