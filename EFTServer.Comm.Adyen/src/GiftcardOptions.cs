namespace EFTServer.Comm.Adyen
{
    using System;

    /// <summary>
    /// Options of a gift card call, named as the library's option strings (see TransactionOptions).
    /// </summary>
    [Flags]
    public enum GiftcardOptions
    {
        ReceiptHandler = 0,
        ForcedDecline = 0x20
    }
}
