/*
 * Reads staff accounts from the Accounts table, together with rights-group level data for the
 * running application, and writes PIN codes back. Each query first asks the platform for the
 * application identifier. It then builds JSON paths of the form
 * "$.<identifier>.application_levels", plus ".application_access" for the list, and JSON_EXTRACT
 * applies them to the group's group_applications column. Each read filters out deleted accounts
 * and accounts whose group is deleted.
 */
using Database;

namespace CheckoutCore
{
    public class Accounts
    {
        // ------------------------------------------------------------------------------
        // Fetches all enabled accounts for the current application type
        // ------------------------------------------------------------------------------
        public static ResultSet FetchAccounts()
        {
            // The identifier is requested on every call; nothing here caches it.
            string PlatformAppIdentifier = Platform.PlatformAPI.AppIdentifier();

            // The two QueryParams fill the ? marks in order: the first path feeds the
            // account_levels column and the second feeds the access test in WHERE. Because
            // group_deleted = 'N' sits in WHERE, an account without a matching RightsGroups row
            // gets NULL there and is dropped, so this LEFT JOIN acts like an inner join for
            // groups. The profile picture column stays NULL unless storage_storageId is positive.
            return Database.Database.Query(
                "SELECT `Accounts`.*, JSON_EXTRACT(`group_applications`, ?) AS `account_levels`, CASE WHEN `storage_storageId` > 0 THEN `storage_thumbnail` || '.' || `storage_extension`ELSE NULL END AS `account_profilePicture` FROM `Accounts` LEFT JOIN `RightsGroups` ON `account_groupId` = `group_groupId` LEFT JOIN `Storage` ON `account_profilePicture` = `storage_storageId` WHERE `account_deleted` = 'N' AND `group_deleted` = 'N' AND JSON_EXTRACT(`group_applications`, ?) = 'Y' ORDER BY `account_display`",
                new QueryParams() { "$." + PlatformAppIdentifier + ".application_levels", "$." + PlatformAppIdentifier + ".application_access" }
                );
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Fetches a single account on [AccountId]
        // ------------------------------------------------------------------------------
        public static DAO.AccountsDAO FetchAccount(int AccountId)
        {
            string PlatformAppIdentifier = Platform.PlatformAPI.AppIdentifier();

            // Unlike FetchAccounts, this query makes no application_access test, so an account
            // whose group has no access flag for this application is still returned; only the
            // level data is extracted.
            return Database.Database.Query(
                "SELECT *, JSON_EXTRACT(`group_applications`, ?) AS `account_levels` FROM `Accounts` LEFT JOIN `RightsGroups` ON `account_groupId` = `group_groupId` WHERE `account_accountId` = ? AND `account_deleted` = 'N' AND `group_deleted` = 'N' ORDER BY `account_display`",
                new QueryParams() { "$." + PlatformAppIdentifier + ".application_levels", AccountId }
                ).Fetch<DAO.AccountsDAO>();
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Fetches a single account on [Barcode]
        // ------------------------------------------------------------------------------
        public static DAO.AccountsDAO FetchAccountByBarcode(string Barcode)
        {
            string PlatformAppIdentifier = Platform.PlatformAPI.AppIdentifier();

            // This has the same shape as FetchAccount but matches on account_identifierCode, and
            // ORDER BY sets the row order when several accounts share one code.
            return Database.Database.Query(
                "SELECT *, JSON_EXTRACT(`group_applications`, ?) AS `account_levels` FROM `Accounts` LEFT JOIN `RightsGroups` ON `account_groupId` = `group_groupId` WHERE `account_identifierCode` = ? AND `account_deleted` = 'N' AND `group_deleted` = 'N' ORDER BY `account_display`",
                new QueryParams() { "$." + PlatformAppIdentifier + ".application_levels", Barcode }
                ).Fetch<DAO.AccountsDAO>();
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Updates the account PIN code
        // ------------------------------------------------------------------------------
        public static void UpdatePINCode(int AccountID, string PINCode)
        {
            // The PIN is written exactly as passed; an AccountID that does not exist matches no
            // row and nothing changes.
            Database.Database.Query(
                "UPDATE `Accounts` SET `account_PINCode` = ?  WHERE `account_accountId` = ?",
                new QueryParams() { PINCode, AccountID }
                );
        }
        // ------------------------------------------------------------------------------

    }


}
