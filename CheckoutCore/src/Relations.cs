/*
 * Looks up relations by pairs of column and value, joining each relation's invoice address and its
 * priority 1 person; FetchRelation uses this with the id column.
 */
using System;
using Database;
using CheckoutCore.DAO;

namespace CheckoutCore
{
	public class Relations
	{
		public static RelationsDAO FetchRelation(Int32 RelationId)
		{
			return LookupRelations(new String[] { "relation_relationId" }, new Object[] { RelationId }).Fetch().Fill <RelationsDAO> ();
		}

		/// <summary>
		/// Columns and Params pair up by index and must have the same non-zero length. String
		/// values match while ignoring spaces and case: for column X and value "ab 12", the
		/// condition is UPPER(REPLACE(`X`,' ', '')) = ? with "AB12". Other values must match
		/// exactly. Params is cloned, so the caller's array keeps its values.
		/// </summary>
		public static ResultSet LookupRelations(String[] Columns, Object[] Params)
		{
			if (Columns.Length != Params.Length || Columns.Length == 0)
			{
				throw new Exception("Parameter/Column length mismatch ot not provided.");
			}

			String[] Conditions = new String[Columns.Length];
			Object[] AltParams = (Object[]) Params.Clone();

			for (int i = 0; i < Columns.Length; i++)
			{
				Conditions[i] = "`" + Columns[i] + "` = ?";

				if (AltParams.GetValue(i).GetType().Equals(typeof(String)))
				{
					Conditions[i] = "UPPER(REPLACE(`" + Columns[i] + "`,' ', '')) = ?";
					AltParams.SetValue(AltParams.GetValue(i).ToString().Replace(" ", "").ToUpper(), i);
				}
			}

			return Database.Database.Query("SELECT * FROM `Relations` LEFT JOIN `RelationsAddresses` ON `relation_relationId` = `address_relationId` AND `relation_invoiceAddressPriority` = `address_priority` AND `address_deleted` = 'N' LEFT JOIN `RelationsPersons` ON `relation_relationId` = `person_relationId` AND `person_priority` = 1 AND `person_deleted` = 'N' WHERE `relation_deleted` = 'N' AND " + String.Join(" AND ", Conditions), new QueryParams(AltParams));
		}

	}
}
