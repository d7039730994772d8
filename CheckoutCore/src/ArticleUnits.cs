/*
 * Reads sales unit records and gathers weight units into families. A unit belongs to a family
 * either as the master, through its own id, or through unit_mainUnitId pointing at that master.
 * FetchLinkedWeights turns such a family into a map from unit id to unit_ratio.
 */
using Database;
using System.Collections.Generic;

namespace CheckoutCore
{
    // ------------------------------------------------------------------------------
    // Sales units and calculation
    // ------------------------------------------------------------------------------
    public class ArticleUnits
    {
        // ------------------------------------------------------------------------------
        // Returns a single sales unit record based on [UnitId]
        // ------------------------------------------------------------------------------
        public static DAO.ArticleUnitsDAO FetchUnit(int UnitId)
        {
            return Database.Database.Query(
                "SELECT * FROM `ArticleUnits` WHERE `unit_unitId` = ? AND `unit_deleted` = 'N'",
                new QueryParams() { UnitId }
                ).Fetch<DAO.ArticleUnitsDAO>();
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Fetch all systemwide weight units
        // ------------------------------------------------------------------------------
        public static ResultSet FetchWeightUnits()
        {
            // Only units flagged unit_weight = 'Y' appear, sorted by description.
            return Database.Database.Query(
                "SELECT * FROM `ArticleUnits` WHERE `unit_weight` = 'Y' AND `unit_deleted` = 'N' ORDER BY `unit_description` ASC"
                );
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Fetch all connected units with the same mainUnitId or master unit based on the provided [UnitId]
        // ------------------------------------------------------------------------------
        public static Dictionary<int, double> FetchLinkedWeights(int UnitId)
        {
            // This map is filled in the row order of the query below.
            Dictionary<int, double> LinkedWeights = new Dictionary<int, double>();
            // UnitId is bound twice, once per ? mark, so the result holds the unit itself plus
            // every non-deleted unit whose unit_mainUnitId equals it. Passing a child unit's id
            // returns that child and the units pointing at it, not its siblings.
            ResultSet Weights = Database.Database.Query(
                "SELECT * FROM `ArticleUnits` WHERE (`unit_unitId` = ? OR `unit_mainUnitId` = ?) AND `unit_deleted` = 'N' ORDER BY `unit_description` ASC",
                new QueryParams() { UnitId, UnitId }
                );

            // Dictionary.Add throws if the same unit id arrives twice; an id with no matching rows
            // yields an empty map.
            while(Weights.Read())
                LinkedWeights.Add(Weights.GetInt("unit_unitId"), Weights.GetDouble("unit_ratio"));

            return LinkedWeights;
        }
        // ------------------------------------------------------------------------------

    }
    // ------------------------------------------------------------------------------


}
