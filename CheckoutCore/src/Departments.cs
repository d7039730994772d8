/*
 * Reads department records with their VAT description and percentage attached, and reports whether
 * any active department requires serial numbers.
 */
using Database;

namespace CheckoutCore
{
    public class Departments
    {
        // ------------------------------------------------------------------------------
        // Fetches a single department based on [DepartmentId]
        // ------------------------------------------------------------------------------
        public static DAO.DepartmentsDAO FetchDepartment(int DepartmentId)
        {
            // VATCodes is LEFT JOINed, so a department without a matching VAT row still returns,
            // with both VAT fields NULL.
            return Database.Database.Query(
                "SELECT `Departments`.*, `vat_description` AS `department_vatDescription`, `vat_percentage` AS `department_vatPercentage` FROM `Departments` LEFT JOIN `VATCodes` ON `department_vatId` = `vat_vatId` WHERE `department_departmentId` = ? AND `department_deleted` = 'N'",
                new QueryParams() { DepartmentId }
                ).Fetch<DAO.DepartmentsDAO>();
        }
        // ------------------------------------------------------------------------------



        // ------------------------------------------------------------------------------
        // Returns boolean determining wether any department has its 'Require Serial Numbers' setting enabled
        // ------------------------------------------------------------------------------
        public static bool RequiresSerialNumbers()
        {
            // One non-deleted department whose department_serials is positive after the integer
            // cast is enough to return true.
            return Database.Database.Query(
                "SELECT COUNT(*) AS `rowCount` FROM `Departments` WHERE CAST(`department_serials` AS int) > 0 AND `department_deleted` = 'N'"
                ).Fetch().GetInt("rowCount") > 0;
        }
        // ------------------------------------------------------------------------------
    }


}
