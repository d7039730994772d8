/*
 * Lists, searches and fetches article deposit records and leaves out rows marked deleted. The list
 * and search queries share one ordering rule: by value ascending, optionally preceded by
 * favourites first. The parameterless list overload always asks for the favourite ordering.
 */
using Database;

namespace CheckoutCore
{
    public class ArticleDeposits
    {
        // ------------------------------------------------------------------------------
        // Returns a list of all available deposits
        // ------------------------------------------------------------------------------
        public static ResultSet FetchDepositList()
        {
            return FetchDepositList(true);
        }
        // ------------------------------------------------------------------------------
        // Returns a list of all available deposits (Optional sorting by favorite)
        // ------------------------------------------------------------------------------
        public static ResultSet FetchDepositList(bool SortFavorite)
        {
            // With SortFavorite true the clause becomes "ORDER BY `deposit_favorite` DESC,
            // `deposit_value` ASC"; with false only the value sort remains. Only one of two fixed
            // literals is spliced into the SQL.
            return Database.Database.Query(
                "SELECT * FROM `ArticleDeposits` WHERE `deposit_deleted` = 'N' ORDER BY " + (SortFavorite ? "`deposit_favorite` DESC, " : "") + " `deposit_value` ASC"
                );
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Searches the deposit list based on the provided keywords
        // ------------------------------------------------------------------------------
        public static ResultSet SearchDeposit(string Keywords, bool SortFavorite)
        {
            // The keywords are wrapped in % on both sides, so "cola" matches any description
            // containing it. An empty string gives "%%", which matches every description that is
            // not NULL, and any % or _ in the keywords act as LIKE wildcards.
            return Database.Database.Query(
                "SELECT * FROM `ArticleDeposits` WHERE `deposit_description` LIKE ? AND `deposit_deleted` = 'N' ORDER BY " + (SortFavorite ? "`deposit_favorite` DESC, " : "") + " `deposit_value` ASC",
                new QueryParams() { "%" + Keywords + "%" }
                );
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Returns a single record based on [DepositId]
        // ------------------------------------------------------------------------------
        public static DAO.ArticleDepositsDAO FetchDeposit(int DepositId)
        {
            // A deleted id and an unknown id both match no row.
            return Database.Database.Query(
                "SELECT * FROM `ArticleDeposits` WHERE `deposit_depositId` = ? AND `deposit_deleted` = 'N'",
                new QueryParams() { DepositId }
                ).Fetch<DAO.ArticleDepositsDAO>();
        }
        // ------------------------------------------------------------------------------
    }


}
