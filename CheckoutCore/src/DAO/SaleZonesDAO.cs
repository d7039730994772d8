/*
 * Carries one sale zone's id, description and revision timestamp as plain properties.
 */
namespace CheckoutCore.DAO
{
    public class SaleZonesDAO
    {
        public string zone_revisionTimestamp { get; set; }

        public int zone_zoneId { get; set; }

        public string zone_description { get; set; }
    }
}
