/*
 * Reads sale zones from the database: all non-deleted zones, a set of zones by id, or a single
 * zone by id, sorted by description whenever several are returned.
 */
using System;
using System.Collections.Generic;
using Database;
using CheckoutCore.DAO;

namespace CheckoutCore
{
	public class SaleZones
	{
		public static ResultSet FetchSaleZones()
		{
			return Database.Database.Query("SELECT * FROM `SaleZones` WHERE `zone_deleted` = 'N' ORDER BY `zone_description` ASC");
		}

		public static List<SaleZonesDAO> FetchSaleZones (Int32[] ZoneIds)
		{
			// An empty id array returns an empty list without querying, since the query would
			// otherwise contain an empty IN () list.
			if (ZoneIds.Length == 0)
			{
				return new List<SaleZonesDAO> ();
			}
			
			// The integer ids are written straight into the list, so {3, 7} gives IN(3,7).
			return Database.Database.Query("SELECT * FROM `SaleZones` WHERE `zone_zoneId` IN(" + String.Join(",", ZoneIds) + ") AND `zone_deleted` = 'N' ORDER BY `zone_description` ASC").FetchAll <SaleZonesDAO> ();
		}

		public static SaleZonesDAO FetchSaleZone (Int32 ZoneId)
		{
			String Query = "SELECT * FROM `SaleZones` WHERE `zone_zoneId` = ? AND `zone_deleted` = 'N'";
			QueryParams Params = new QueryParams ();
			Params.Add (ZoneId);
			
			return Database.Database.Query(Query, Params).Fetch <SaleZonesDAO> ();
		}

	}
}
