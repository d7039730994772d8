/*
 * Holds a currency's display and rounding settings: ISO code, symbol and where it goes, number of
 * decimals, both separators, and a rounding amount with its type kept as text. Nothing here
 * applies them to any amount.
 */
namespace CheckoutCore.DAO
{
    public class CurrenciesDAO
    {
        public string currency_revisionTimestamp { get; set; }
        public int currency_currencyId { get; set; }
        public string currency_description { get; set; }
        public string currency_iso { get; set; }
        public string currency_symbol { get; set; }
        public string currency_symbolLocation { get; set; }
        public int currency_decimals { get; set; }
        public string currency_decimalSeperator { get; set; }
        public string currency_thousandSeperator { get; set; }
        public double currency_rounding { get; set; }
        public string currency_roundingType { get; set; }
    }
}
