/*
 * Returns all non-deleted relation groups, ordered by description, as a raw result set.
 */
using Database;

namespace CheckoutCore
{
	public class RelationGroups
	{
		public static ResultSet FetchRelationGroups()
		{
			return Database.Database.Query("SELECT * FROM `RelationGroups` WHERE `group_deleted` = 'N' ORDER BY `group_description` ASC");
		}
	}
}
