/*
 * Looks up articles for the checkout: a keyword search at one price level, a full record fetch
 * with related descriptions, an image path lookup, barcode resolution and a check of serial number
 * settings. Barcode lookup first tries an internal code format. Otherwise it searches article
 * codes and identifiers, including a six-character prefix match for weight articles. The
 * internal-code path reuses FetchArticle.
 */
using Database;
using System.Text;

namespace CheckoutCore
{
    public class Articles
    {
        // ------------------------------------------------------------------------------
        // Searches all articles based on the provided keywords
        // ------------------------------------------------------------------------------
        public static ResultSet SearchArticles(string Keywords)
        {
            // Defaults to price level 1.
            return SearchArticles(Keywords, 1);
        }
        public static ResultSet SearchArticles(string Keywords, int Pricelevel)
        {
            // Pricelevel is spliced into the column name, so 3 reads `article_pricelevel3` and
            // returns it as `article_pricelevel`; a level with no such column makes the query
            // fail. Joining identifiers can give one row per barcode, and GROUP BY
            // article_articleId folds these back to one row per article carrying one of its
            // identifiers. The contents text takes the box form only when article_boxContents is
            // positive, and the location text is built only when article_locationId is positive.
            // At most 500 rows come back.
            return Database.Database.Query(
                "SELECT" +
                "  `article_articleId`," +
                "  `identifier_identifier` AS `article_identifier`," +
                "  `article_description`," +
                "  TRIM(CASE WHEN `article_boxContents` > 0 THEN `article_box` || ' / ' || `article_package` || ' ' || `article_boxContents` || 'x' || `article_contents` || ' ' || `article_contentsUnit` ELSE `article_package` || ' ' || `article_contents` || ' ' || `article_contentsUnit` END) AS `article_contents`," +
                "  `article_pricelevel" + Pricelevel.ToString() + "` AS `article_pricelevel`," +
                "  `vat_percentage` AS `article_vatPercentage`," +
                "  `deposit_value` AS `article_deposit`," +
                "  `homecopy_value` AS `article_homeCopy`," +
                "  `article_removal`," +
                "  CASE WHEN `article_locationId` > 0 THEN `location_short` || '.' || `article_row` || '-' || `article_shelf` || '/' || `article_position` ELSE NULL END AS `article_location`" +
                " FROM `Articles`" +
                " LEFT JOIN `ArticlesIdentifiers` ON `article_articleId` = `identifier_articleId` AND `identifier_deleted` = 'N'" +
                " LEFT JOIN `VATCodes` ON `article_vatId` = `vat_vatId`" +
                " LEFT JOIN `ArticleDeposits` ON `article_depositId` = `deposit_depositId`" +
                " LEFT JOIN `ArticleHomecopy` ON `article_homeCopyId` = `homecopy_homecopyId`" +
                " LEFT JOIN `ArticleLocations` ON `article_locationId` = `location_locationId`" +
                " WHERE `article_description` LIKE ? AND `article_deleted` = 'N'" +
                " GROUP BY `article_articleId`" +
                " ORDER BY `article_description` ASC LIMIT 500",
                new QueryParams() { "%" + Keywords + "%" }
                );
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Fetches a single article based on [ArticleId]
        // ------------------------------------------------------------------------------
        public static DAO.ArticlesDAO FetchArticle(int ArticleId)
        {
            // Every lookup table is LEFT JOINed, so an article whose department, group, VAT,
            // deposit, home copy or location row is missing still returns, with those aliased
            // fields NULL.
            return Database.Database.Query(
                "SELECT `Articles`.*, `department_description` AS `article_departmentDescription`, `group_description` AS `article_groupDescription`, `vat_description` AS `article_vatDescription`, `vat_percentage` AS `article_vatPercentage`, `deposit_value` AS `article_depositValue`, `homecopy_value` AS `article_homeCopyValue`, `location_short` AS `article_locationShort` FROM `Articles` LEFT JOIN `Departments` ON `article_departmentId` = `department_departmentId` LEFT JOIN `DepartmentsGroups` ON `article_groupId` = `group_groupId` LEFT JOIN `VATCodes` ON `article_vatId` = `vat_vatId` LEFT JOIN `ArticleDeposits` ON `article_depositId` = `deposit_depositId` LEFT JOIN `ArticleHomecopy` ON `article_homeCopyId` = `homecopy_homecopyId` LEFT JOIN `ArticleLocations` ON `article_locationId` = `location_locationId` WHERE `article_articleId` = ? AND `article_deleted` = 'N'",
                new QueryParams() { ArticleId }
                ).Fetch<DAO.ArticlesDAO>();
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Fetch the first linked image to an article, return as local file path
        // ------------------------------------------------------------------------------
        public static string FetchArticleImage(int ArticleId)
        {
            // Files without a thumbnail are skipped and the lowest file_priority wins, so at most
            // one row is read.
            ResultSet ImageData = Database.Database.Query(
                "SELECT * FROM `ArticlesFiles` WHERE `file_articleId` = ? AND `file_deleted` = 'N' AND `file_storageThumbnail` != '' ORDER BY `file_priority` ASC LIMIT 1",
                new QueryParams() { ArticleId }
                ).Fetch();

            // A path is built only when the row carries a positive storage id. The file name is
            // the storage hash, a dot and the extension, and the platform storage resolves it to a
            // local path.
            if(ImageData.GetInt("file_storageId") > 0)
                return Platform.Storage.GetLocalFilePath(ImageData.GetString("file_storageHash") + "." + ImageData.GetString("file_storageExtension"));

            // Null tells the caller there is no usable image.
            return null;
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Lookup barcode entry
        // ------------------------------------------------------------------------------
        public static DAO.ArticlesDAO LookupBarcode(string Barcode)
        {
            // The length test guarantees that the 3 + 9 characters read below exist. Example:
            // "268000001234" hands "000001234" to ParseInt, and the result is fetched directly as
            // an article id, bypassing the identifier tables.
            if(Barcode.Length >= 12 && Barcode.Substring(0, 3) == "268")
                // Internal codetype - the article id is held in the 9 characters after 268
                return FetchArticle(AvaloniaTools.Parsers.ParseInt(Barcode.Substring(3, 9)));

            // Otherwise a single WHERE tries the article code, any identifier, and, for WEIGHT
            // articles, the first six characters of an identifier against the first six of the
            // scan. Example: "2123450012345" passes "212345" as the third parameter, while a scan
            // shorter than six characters is passed whole. Several articles can match these
            // conditions.
            return Database.Database.Query(
                "SELECT `Articles`.* FROM `Articles` LEFT JOIN `ArticlesIdentifiers` ON `article_articleId` = `identifier_articleId` AND `identifier_deleted` = 'N' WHERE (`article_code` = ? OR `identifier_identifier` = ? OR (SUBSTR(`identifier_identifier`, 1 ,6) = ? AND `article_type` = 'WEIGHT')) AND `article_deleted` = 'N'",
                new QueryParams() { Barcode, Barcode, Barcode.Substring(0, Barcode.Length > 6 ? 6 : Barcode.Length) }
                ).Fetch<DAO.ArticlesDAO>();
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Returns boolean determining wether any article has its 'Require Serial Numbers' setting enabled
        // ------------------------------------------------------------------------------
        public static bool RequiresSerialNumbers()
        {
            // The query counts non-deleted articles whose article_requireSerials is positive after
            // the integer cast; a single such article makes the result true.
            return Database.Database.Query(
                "SELECT COUNT(*) AS `rowCount` FROM `Articles` WHERE CAST(`article_requireSerials` AS int) > 0 AND `article_deleted` = 'N'"
                ).Fetch().GetInt("rowCount") > 0;
        }
        // ------------------------------------------------------------------------------

    }


}
