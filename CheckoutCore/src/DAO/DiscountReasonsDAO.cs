/*
 * Pairs a discount reason id with its description.
 */
namespace CheckoutCore.DAO
{
    public class DiscountReasonsDAO
    {
        public int reason_reasonId { get; set; }
        public string reason_description { get; set; }
    }
}
