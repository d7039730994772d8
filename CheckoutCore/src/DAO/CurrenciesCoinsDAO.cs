/*
 * A plain data holder for one coin entry: its id, description, type text, and a value and roll
 * kept as doubles.
 */
namespace CheckoutCore.DAO
{
    public class CurrenciesCoinsDAO
    {
        public int coin_coinId { get; set; }
        public string coin_description { get; set; }
        public string coin_type { get; set; }
        public double coin_value { get; set; }
        public double coin_roll { get; set; }
    }
}
