/*
 * Holds the inputs of one gift card request as settable properties with no checks or defaults of
 * their own: merchant account, card number and expiry, card mask and its bounds, options, and the
 * amount as a currency plus an integer value.
 */
namespace EFTServer.Comm.Adyen
{
    public class GiftcardParams
    {
        public string MerchantAccount { get; set; }
        public string CardType { get; set; }
        public string Reference { get; set; }
        public string CardNumber { get; set; }
        public int ExpiryMonth { get; set; }
        public int ExpiryYear { get; set; }
        public string CardMask { get; set; }
        public int CardMaskMin { get; set; }
        public int CardMaskMax { get; set; }
        public GiftcardOptions Options { get; set; }


        public string AmountCurrency { get; set; }
        public int AmountValue { get; set; }
    }
}
