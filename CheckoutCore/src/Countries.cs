using Database;

namespace CheckoutCore
{
    /// <summary>
    /// Read-only lookup of countries.
    /// </summary>
    public class Countries
    {
        // ------------------------------------------------------------------------------
        // Fetch a listing of all available countries for the relations dialog and POS configuration form
        // ------------------------------------------------------------------------------
        public static ResultSet FetchCountries()
        {
            // Deleted countries are excluded, and the rest are sorted by description.
            return Database.Database.Query(
                "SELECT * FROM `Countries` WHERE `country_deleted` = 'N' ORDER BY `country_description` ASC"
                );
        }
        // ------------------------------------------------------------------------------
    }


}
