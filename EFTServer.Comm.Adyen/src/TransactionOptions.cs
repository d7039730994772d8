/*
 * Bit flags for transaction options, combined with bitwise OR.
 */
namespace EFTServer.Comm.Adyen
{
    using System;

    [Flags]
    public enum TransactionOptions
    {
        /// <summary>
        /// Zero means no bits are set, so HasFlag(ReceiptHandler) is always true.
        /// </summary>
        ReceiptHandler = 0,
        GetAdditionalData = 1,
        AskGratuity = 2,
        KeyedEntry = 4,
        BypassPin = 8,
        ForcedOnline = 0x10,
        ForcedDecline = 0x20,
        EnableMagstripeFallback = 0x40,
        AllowPartialAuthorisation = 0x80
    }
}
