/*
 * A plain data holder for one deposit entry: its id, description, numeric value, barcode and a
 * favorite field kept as text.
 */
namespace CheckoutCore.DAO
{
    public class ArticleDepositsDAO
    {
        public int deposit_depositId { get; set; }
        public string deposit_description { get; set; }
        public double deposit_value { get; set; }
        public string deposit_barcode { get; set; }
        public string deposit_favorite { get; set; }
    }
}
