/*
 * Fetches one discount reason by id from DiscountReasons; the query excludes a deleted reason just
 * as it excludes an unknown id.
 */
using Database;

namespace CheckoutCore
{
    public class DiscountReasons
    {
        // ------------------------------------------------------------------------------
        // Fetches a single discount reason based on [ReasonId]
        // ------------------------------------------------------------------------------
        public static DAO.DiscountReasonsDAO FetchReason(int ReasonId)
        {
            // The reason_deleted test keeps soft-deleted reasons from being returned.
            return Database.Database.Query(
                "SELECT * FROM `DiscountReasons` WHERE `reason_reasonId` = ? AND `reason_deleted` = 'N'",
                new QueryParams() { ReasonId }
                ).Fetch<DAO.DiscountReasonsDAO>();
        }
        // ------------------------------------------------------------------------------
    }


}
