/*
 * Returns the non-deleted relation business types sorted by description, as a raw result set that
 * the caller reads. Nothing is cached, so each call queries the database again.
 */
using Database;

namespace CheckoutCore
{
    public class BusinessTypes
    {
        // ------------------------------------------------------------------------------
        // Fetch a listing of all available business types for the relations dialog
        // ------------------------------------------------------------------------------
        public static ResultSet FetchBusinessTypes()
        {
            return Database.Database.Query(
                "SELECT * FROM `RelationBusinessTypes` WHERE `type_deleted` = 'N' ORDER BY `type_description` ASC"
                );
        }
        // ------------------------------------------------------------------------------
    }


}
