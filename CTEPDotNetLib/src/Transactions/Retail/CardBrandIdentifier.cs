/*
 * Card brands, each a distinct single bit in a 64-bit unsigned enum, so several brands can be
 * combined into one mask. There are 36 members, covering bits 0 to 35.
 */
namespace CTEPDotNetLib.Transactions.Retail
{
    /// <summary>
    /// The ulong base is needed because DebitMastercard sits at bit 35 (0x800000000), beyond 32-bit
    /// int. Combine brands with OR and test them with AND: Visa | AMEX gives 0x90, and (mask &amp;
    /// Visa) != 0 checks for Visa. No Flags attribute is applied, so ToString on a combined value
    /// prints the number rather than the brand names. A new brand would take the next free bit,
    /// 0x1000000000.
    /// </summary>
    public enum CardBrandIdentifier:ulong
    {
        BancontactMisterCash = 0x0000000000000001,
        Bancontact           = 0x0000000000000002,
        Maestro              = 0x0000000000000004,
        MasterCard           = 0x0000000000000008,
        Visa                 = 0x0000000000000010,
        VisaElectron         = 0x0000000000000020,
        VPAY                 = 0x0000000000000040,
        AMEX                 = 0x0000000000000080,
        WLCompanyCards       = 0x0000000000000100,
        WLCompanyCardsInternational = 0x0000000000000200,
        CartesBancaires      = 0x0000000000000400,
        DinersDiscover       = 0x0000000000000800,
        JCB                  = 0x0000000000001000,
        UnionPay             = 0x0000000000002000,
        Monizze              = 0x0000000000004000,
        CMFC                 = 0x0000000000008000,
        BasicCard            = 0x0000000000010000,
        BuyWay               = 0x0000000000020000,
        PASS                 = 0x0000000000040000,
        SodexoCard           = 0x0000000000080000,
        Edenred              = 0x0000000000100000,
        CCVCard              = 0x0000000000200000,
        Travelcard           = 0x0000000000400000,
        CompanyCards         = 0x0000000000800000,
        WorldlineWL          = 0x0000000001000000,
        EquensWL             = 0x0000000002000000,
        Yourgift             = 0x0000000004000000,
        Giftcard             = 0x0000000008000000,
        KADOZ                = 0x0000000010000000,
        RES                  = 0x0000000020000000,
        GoodPay              = 0x0000000040000000,
        /// <summary>
        /// Payconiq at bit 31 is already too large for a positive signed int.
        /// </summary>
        Payconiq             = 0x0000000080000000,
        /// <summary>
        /// Alipay is the first value above 32 bits, at 0x100000000, which is 2^32.
        /// </summary>
        Alipay               = 0x0000000100000000,
        WeChatPay            = 0x0000000200000000,
        VisaDebit            = 0x0000000400000000,
        DebitMastercard      = 0x0000000800000000,
    }
}
