// Part of the platform stand-in: searching the receipts tills synced (receipts.json) and the day
// report summed from them.
using System.Text.Json.Nodes;

namespace PlatformServer;

public static class HistoryFunctions
{
	record Line(int Zone, int Department, double Amount);

	static IEnumerable<JsonObject> Receipts(PlatformCall Call)
	{
		Call.Device(Call.State.Devices());
		return ((JsonArray)Call.State.Read("receipts.json", new JsonArray())).OfType<JsonObject>();
	}

	static IEnumerable<JsonObject> Rules(JsonObject Receipt)
	{
		return (Receipt["order_parts"] as JsonArray ?? new JsonArray()).SelectMany(Part => (Part?["part_rules"] as JsonArray ?? new JsonArray()).OfType<JsonObject>());
	}

	/// <summary>
	/// [receiptNumber, "yyyy-MM-dd" or null, customer, articleId, serial]: the stored receipts that
	/// match every filter given (an empty text or an article id of 0 or less filters nothing), the
	/// newest first. The customer is found in the invoice company, person and names.
	/// </summary>
	[Function("searchReceipts")]
	public static JsonNode? SearchReceipts(PlatformCall Call)
	{
		string Number = Call.Text(0), Date = (string?)Call.Parameter(1) ?? "", Customer = Call.Text(2), Serial = Call.Text(4);
		int ArticleId = int.TryParse(Call.Text(3), out var Id) ? Id : 0;
		var Found = Receipts(Call).Where(Receipt =>
			(Number == "" || (string?)Receipt["order_receiptNumber"] == Number)
			&& (Date == "" || ((string?)Receipt["order_timestamp"] ?? "").StartsWith(Date))
			&& (Customer == "" || new[] { "order_invoiceCompanyname", "order_invoicePerson", "order_invoiceFirstname", "order_invoiceLastname" }
				.Any(Field => ((string?)Receipt[Field] ?? "").Contains(Customer, StringComparison.OrdinalIgnoreCase)))
			&& (ArticleId <= 0 || Rules(Receipt).Any(Rule => (int?)Rule["rule_articleId"] == ArticleId))
			&& (Serial == "" || Rules(Receipt).Any(Rule => (Rule["rule_serials"] as JsonArray ?? new JsonArray()).Any(Item => (string?)Item?["serial_serial"] == Serial))));
		return new JsonArray(Found.OrderByDescending(Receipt => (string?)Receipt["order_timestamp"]).Select(Receipt => (JsonNode)Receipt.DeepClone()).ToArray());
	}

	/// <summary>
	/// [saleZoneIds]: today's turnover (finished receipts, not cancelled, not in training) per
	/// department and sale zone: each line's total less its share of the order discount.
	/// </summary>
	[Function("fetchReport")]
	public static JsonNode? FetchReport(PlatformCall Call)
	{
		var Zones = Call.Parameter(0)!.AsArray().Select(Zone => (int)Zone!).ToList();
		var Departments = Call.State.Table("Departments").OfType<JsonObject>().ToDictionary(Row => (int)Row["department_departmentId"]!, Row => (string?)Row["department_description"]);
		var Today = DateTime.Now.ToString("yyyy-MM-dd");
		var Lines = Receipts(Call)
			.Where(Receipt => (string?)Receipt["order_state"] == "FINAL" && (string?)Receipt["order_cancelled"] != "Y" && (string?)Receipt["order_training"] != "Y"
				&& ((string?)Receipt["order_timestamp"] ?? "").StartsWith(Today) && Zones.Contains((int?)Receipt["order_saleZoneId"] ?? 0))
			.SelectMany(Receipt => Rules(Receipt).Where(Rule => ((int?)Rule["rule_departmentId"] ?? 0) > 0).Select(Rule => new Line(
				(int)Receipt["order_saleZoneId"]!,
				(int)Rule["rule_departmentId"]!,
				((double?)Rule["rule_total"] ?? 0) - ((double?)Rule["rule_orderDiscountNett"] ?? 0)))).ToList();

		JsonObject PerZone(IEnumerable<Line> Part)
		{
			var Sums = new JsonObject();
			foreach (var Zone in Zones)
			{
				Sums["zone_" + Zone] = Math.Round(Part.Where(Line => Line.Zone == Zone).Sum(Line => Line.Amount), 2);
			}
			return Sums;
		}

		var Report = new JsonArray();
		foreach (var Department in Lines.GroupBy(Line => Line.Department).OrderBy(Group => Group.Key))
		{
			Report.Add(new JsonObject
			{
				["department_description"] = Departments.GetValueOrDefault(Department.Key),
				["department_saleZones"] = PerZone(Department),
				["department_total"] = Math.Round(Department.Sum(Line => Line.Amount), 2)
			});
		}
		return new JsonObject
		{
			["report_departments"] = Report,
			["report_totals"] = new JsonObject { ["total_saleZones"] = PerZone(Lines), ["total_total"] = Math.Round(Lines.Sum(Line => Line.Amount), 2) }
		};
	}
}
