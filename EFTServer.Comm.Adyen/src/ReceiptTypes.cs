namespace EFTServer.Comm.Adyen
{
    /// <summary>
    /// The kind of transaction a receipt bundle belongs to; Unknown for any other type string.
    /// </summary>
    public enum ReceiptTypes
    {
        Unknown,
        Payment,
        Refund,
        GiftCard
    }
}
