// Part of the platform stand-in: the cash drawers (drawers.json: start contents, last count and
// the counts made) and what they should hold since their last count, from the receipts tills
// synced (receipts.json) and the invoice payments (invoices.json).
using System.Text.Json.Nodes;

namespace PlatformServer;

public static class DrawerFunctions
{
	/// <summary>
	/// []: every drawer with what came in since its last count. Counted payment methods (cash)
	/// add to the drawer's contents, less the change given; each other payment method is a total
	/// of its own. Only the main drawer takes the payments.
	/// </summary>
	[Function("fetchDrawers")]
	public static JsonNode? FetchDrawers(PlatformCall Call)
	{
		Call.Device(Call.State.Devices());
		var Methods = Call.State.Table("PaymentMethods").OfType<JsonObject>().ToDictionary(Row => (int)Row["method_methodId"]!, Row => (string?)Row["method_count"] == "Y");
		var Answer = new JsonArray();
		foreach (var Drawer in Drawers(Call).OfType<JsonObject>())
		{
			var Since = (string?)Drawer["drawer_lastCount"] ?? "";
			var Payments = (string?)Drawer["drawer_mainDrawer"] == "Y" ? PaymentsSince(Call, Since) : new List<(int Method, double Amount)>();
			double Added = Payments.Where(Payment => Methods.GetValueOrDefault(Payment.Method)).Sum(Payment => Payment.Amount);
			var Totals = new JsonArray(new JsonObject
			{
				["total_type"] = "M",
				["total_currencyId"] = 1,
				["total_paymentMethodId"] = 0,
				["total_amountExpected"] = Math.Round(((double?)Drawer["drawer_startContents"] ?? 0) + Added, 2)
			});
			foreach (var Method in Payments.Where(Payment => !Methods.GetValueOrDefault(Payment.Method)).GroupBy(Payment => Payment.Method).OrderBy(Group => Group.Key))
			{
				Totals.Add(new JsonObject
				{
					["total_type"] = "P",
					["total_currencyId"] = 0,
					["total_paymentMethodId"] = Method.Key,
					["total_amountExpected"] = Math.Round(Method.Sum(Payment => Payment.Amount), 2)
				});
			}
			Answer.Add(new JsonObject
			{
				["drawer_drawerId"] = Drawer["drawer_drawerId"]?.DeepClone(),
				["drawer_mainDrawer"] = Drawer["drawer_mainDrawer"]?.DeepClone(),
				["drawer_lastCount"] = Since,
				["drawer_startContents"] = Drawer["drawer_startContents"]?.DeepClone(),
				["drawer_addedContents"] = Math.Round(Added, 2),
				["drawer_totals"] = Totals
			});
		}
		return Answer;
	}

	/// <summary>
	/// [drawerId, accountId, count_information, total_information, comments]: stores the count;
	/// what stays in the drawer (counted less disposed, valued by the coins table) is its new start
	/// contents from now on. Answers the count's number.
	/// </summary>
	[Function("finalizeDrawerCount")]
	public static JsonNode? FinalizeDrawerCount(PlatformCall Call)
	{
		Call.Device(Call.State.Devices());
		var All = Drawers(Call);
		var Drawer = All.OfType<JsonObject>().FirstOrDefault(Drawer => (int?)Drawer["drawer_drawerId"] == (int?)Call.Parameter(0))
			?? throw new PlatformError("The drawer is not known to the platform", "DRAWER_UNKNOWN");
		var Coins = Call.State.Table("CurrenciesCoins").OfType<JsonObject>().ToDictionary(Row => (int)Row["coin_coinId"]!);
		double Counted = 0, Disposed = 0;
		foreach (var Content in Call.Parameter(2)!.AsArray().OfType<JsonObject>())
		{
			var Coin = Coins.GetValueOrDefault((int?)Content["content_coinId"] ?? 0) ?? throw new PlatformError("Unknown coin in the count", "INVALID_PARAMETERS");
			double Value = (double)Coin["coin_value"]!, Roll = (double?)Coin["coin_roll"] ?? 0;
			Counted += ((int?)Content["content_amount"] ?? 0) * Value + ((int?)Content["content_amountRolls"] ?? 0) * Roll;
			Disposed += ((int?)Content["content_amountDispose"] ?? 0) * Value;
		}
		var Now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		var Counts = Drawer["drawer_counts"] as JsonArray ?? (JsonArray)(Drawer["drawer_counts"] = new JsonArray());
		Counts.Add(new JsonObject
		{
			["count_timestamp"] = Now,
			["count_accountId"] = Call.Parameter(1)?.DeepClone(),
			["count_counted"] = Math.Round(Counted, 2),
			["count_disposed"] = Math.Round(Disposed, 2),
			["count_contents"] = Call.Parameter(2)?.DeepClone(),
			["count_totals"] = Call.Parameter(3)?.DeepClone(),
			["count_comments"] = Call.Parameter(4)?.DeepClone()
		});
		Drawer["drawer_lastCount"] = Now;
		Drawer["drawer_startContents"] = Math.Round(Counted - Disposed, 2);
		Call.State.Write("drawers.json", All);
		return Counts.Count;
	}

	static JsonArray Drawers(PlatformCall Call) => (JsonArray)Call.State.Read("drawers.json", new JsonArray());

	/// <summary>
	/// The payments made after the timestamp: those of finished receipts (the change given back
	/// taken from the returning method) and those on invoices.
	/// </summary>
	static List<(int Method, double Amount)> PaymentsSince(PlatformCall Call, string Since)
	{
		var Payments = new List<(int Method, double Amount)>();
		var ReturnMethods = Call.State.Table("PaymentMethods").OfType<JsonObject>().ToDictionary(Row => (int)Row["method_methodId"]!, Row => (int?)Row["method_returnMethodId"] ?? (int)Row["method_methodId"]!);
		foreach (var Receipt in ((JsonArray)Call.State.Read("receipts.json", new JsonArray())).OfType<JsonObject>())
		{
			if ((string?)Receipt["order_state"] != "FINAL" || (string?)Receipt["order_training"] == "Y" || string.CompareOrdinal((string?)Receipt["order_timestamp"] ?? "", Since) <= 0)
			{
				continue;
			}
			var Paid = (Receipt["order_payments"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(Payment => ((int?)Payment["payment_methodId"] ?? 0, (double?)Payment["payment_amount"] ?? 0)).ToList();
			Payments.AddRange(Paid);
			var Change = (double?)Receipt["order_totals"]?["total_return"] ?? 0;
			if (Change != 0 && Paid.Count > 0)
			{
				Payments.Add((ReturnMethods.GetValueOrDefault(Paid.Last().Item1, Paid.Last().Item1), -Change));
			}
		}
		foreach (var Invoice in ((JsonArray)Call.State.Read("invoices.json", new JsonArray())).OfType<JsonObject>())
		{
			Payments.AddRange((Invoice["order_invoicePayments"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()
				.Where(Payment => string.CompareOrdinal((string?)Payment["payment_timestamp"] ?? "", Since) > 0)
				.Select(Payment => ((int?)Payment["payment_methodId"] ?? 0, (double?)Payment["payment_amount"] ?? 0)));
		}
		return Payments;
	}
}
