/*
 * Reads payment methods from the database. It returns either all non-deleted methods sorted by
 * description as a raw result set, or one method by id with its cost department description and
 * its VAT description and percentage joined in under method_cost names.
 */
using System;
using Database;
using CheckoutCore.DAO;

namespace CheckoutCore
{
	public class PaymentMethods
	{
		public static ResultSet FetchPaymentMethods()
		{
			return Database.Database.Query("SELECT * FROM `PaymentMethods` WHERE `method_deleted` = 'N' ORDER BY `method_description` ASC");
		}

		public static PaymentMethodsDAO FetchMethod (Int32 MethodId)
		{
			String Query = "SELECT `PaymentMethods`.*, `department_description` AS `method_costDepartmentDescription`, `vat_description` AS `method_costVatDescription`, `vat_percentage` AS `method_costVatPercentage` FROM `PaymentMethods` LEFT JOIN `Departments` ON `method_costDepartmentId` = `department_departmentId`LEFT JOIN `VATCodes` ON `method_costVatId` = `vat_vatId` WHERE `method_methodId` = ? AND `method_deleted` = 'N'";
			QueryParams Params = new QueryParams ();
			Params.Add (MethodId);
			
			return Database.Database.Query(Query, Params).Fetch<PaymentMethodsDAO> ();
		}

	}
}
