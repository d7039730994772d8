/*
 * Returns every non-deleted relation condition group, sorted by description, as a raw result set.
 */
using Database;

namespace CheckoutCore
{
	public class RelationConditionGroups
	{
		public static ResultSet FetchConditionGroups()
		{
			return Database.Database.Query("SELECT * FROM `RelationConditionsGroups` WHERE `group_deleted` = 'N' ORDER BY `group_description` ASC");
		}
	}
}
