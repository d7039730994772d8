/*
 * Reads the Location table's record and adds the description of its delivery country from
 * Countries.
 */
using Database;

namespace CheckoutCore
{
    public class Location
    {
        // ------------------------------------------------------------------------------
        // Returns the single record in the Location table
        // ------------------------------------------------------------------------------
        public static DAO.LocationDAO FetchLocation()
        {
            // The country join also requires country_deleted = 'N', so a deleted or missing
            // country leaves location_deliveryCountry NULL while the location itself still
            // returns.
            return Database.Database.Query(
                "SELECT `Location`.*, `country_description` AS `location_deliveryCountry` FROM `Location` LEFT JOIN `Countries` ON `location_deliveryCountryId` = `country_countryId` AND `country_deleted` = 'N'"
                ).Fetch<DAO.LocationDAO>();
        }
        // ------------------------------------------------------------------------------
    }


}
