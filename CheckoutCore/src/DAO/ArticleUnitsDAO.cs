/*
 * A plain data holder for a unit: its id, description, short text, main unit id and ratio.
 */
namespace CheckoutCore.DAO
{
    public class ArticleUnitsDAO
    {
        public int unit_unitId { get; set; }
        public string unit_description { get; set; }
        public string unit_short { get; set; }
        public int unit_mainUnitId { get; set; }
        public double unit_ratio { get; set; }
    }
}
