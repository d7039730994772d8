// Part of the platform stand-in: the receipts tills sync (receipts.json, one order object each,
// keyed by order_deviceId + order_receiptNumber) and the XAML package a device may download
// (the files of the state folder's xaml/, zipped).
using System.IO.Compression;
using System.Text.Json.Nodes;

namespace PlatformServer;

public static class ReceiptFunctions
{
	static JsonArray Stored(PlatformCall Call) => (JsonArray)Call.State.Read("receipts.json", new JsonArray());

	static JsonObject? Find(JsonArray Receipts, string Number, int? Device)
	{
		return Receipts.OfType<JsonObject>().FirstOrDefault(Receipt => (string?)Receipt["order_receiptNumber"] == Number && (int?)Receipt["order_deviceId"] == Device);
	}

	/// <summary>
	/// [orders]: stores the calling device's finished receipts (a receipt synced again replaces
	/// its earlier copy) and answers [{order_receiptNumber, order_orderId}].
	/// </summary>
	[Function("syncReceipts")]
	public static JsonNode? SyncReceipts(PlatformCall Call)
	{
		var Device = Call.Device(Call.State.Devices());
		var Receipts = Stored(Call);
		var Answer = new JsonArray();
		foreach (var Order in Call.Parameter(0)!.AsArray().OfType<JsonObject>())
		{
			var Receipt = (JsonObject)Order.DeepClone();
			Receipt["order_deviceId"] = Device["deviceId"]?.DeepClone();
			var Earlier = Find(Receipts, (string?)Receipt["order_receiptNumber"] ?? "", (int?)Receipt["order_deviceId"]);
			if (Earlier != null)
			{
				Receipt["order_orderId"] = Earlier["order_orderId"]?.DeepClone();
				Receipts.Remove(Earlier);
			}
			else
			{
				Receipt["order_orderId"] = Receipts.Count == 0 ? 1 : Receipts.Max(Item => (int?)Item!["order_orderId"] ?? 0) + 1;
			}
			Receipts.Add(Receipt);
			Answer.Add(new JsonObject { ["order_receiptNumber"] = Receipt["order_receiptNumber"]?.DeepClone(), ["order_orderId"] = Receipt["order_orderId"]?.DeepClone() });
		}
		Call.State.Write("receipts.json", Receipts);
		return Answer;
	}

	/// <summary>
	/// [receiptNumber, deviceId, timestamp or null]: a stored receipt, or null. The timestamp is
	/// the receipt's own, or its day as yyMMdd (read from a receipt barcode).
	/// </summary>
	[Function("fetchReceipt")]
	public static JsonNode? FetchReceipt(PlatformCall Call)
	{
		Call.Device(Call.State.Devices());
		var Receipt = Find(Stored(Call), Call.Text(0), (int?)Call.Parameter(1));
		var Asked = (string?)Call.Parameter(2);
		var Timestamp = (string?)Receipt?["order_timestamp"];
		if (Receipt == null || (Asked != null && (Asked.Length == 6 ? Timestamp == null || DateTime.Parse(Timestamp).ToString("yyMMdd") != Asked : Timestamp != Asked)))
		{
			return null;
		}
		return Receipt.DeepClone();
	}

	/// <summary>[receiptNumber, deviceId, timestamp]: counts one more print of a stored receipt.</summary>
	[Function("updatePrintReceiptCount")]
	public static JsonNode? UpdatePrintReceiptCount(PlatformCall Call)
	{
		return Update(Call, Receipt => Receipt["order_receiptPrints"] = ((int?)Receipt["order_receiptPrints"] ?? 0) + 1);
	}

	/// <summary>
	/// [receiptNumber, deviceId, timestamp, relation]: puts the customer on a stored receipt (the
	/// relation and invoice fields the till's OrdersDAO.FillWithRelation sets).
	/// </summary>
	[Function("updateReceiptWithCustomerInformation")]
	public static JsonNode? UpdateReceiptWithCustomerInformation(PlatformCall Call)
	{
		var Relation = Call.Parameter(3)!.AsObject();
		string Field(string Name) => (string?)Relation[Name] ?? "";
		return Update(Call, Receipt =>
		{
			var Id = (int?)Relation["relation_relationId"] ?? 0;
			Receipt["order_relationType"] = Id == -1 ? "ANONYMOUS" : Id > 0 ? "RELATION" : "DEFINED";
			Receipt["order_relationId"] = Id;
			Receipt["order_invoiceBusiness"] = Field("relation_companyname").Length > 0 ? "Y" : "N";
			foreach (var (Order, Source) in new[] { ("companyname", "relation_companyname"), ("coc", "relation_coc"), ("vat", "relation_vat"),
				("title", "person_title"), ("firstname", "person_firstname"), ("insertion", "person_insertion"), ("lastname", "person_lastname"),
				("phonenumber", "person_phonenumber"), ("mailaddress", "person_mailaddress"), ("street", "address_street"),
				("housenumber", "address_housenumber"), ("zipcode", "address_zipcode"), ("city", "address_city"), ("state", "address_state") })
			{
				Receipt["order_invoice" + char.ToUpper(Order[0]) + Order[1..]] = Field(Source);
			}
			Receipt["order_invoiceCountryId"] = Relation["address_countryId"]?.DeepClone();
		});
	}

	static JsonNode? Update(PlatformCall Call, Action<JsonObject> Change)
	{
		Call.Device(Call.State.Devices());
		var Receipts = Stored(Call);
		var Receipt = Find(Receipts, Call.Text(0), (int?)Call.Parameter(1));
		if (Receipt == null || (string?)Call.Parameter(2) != (string?)Receipt["order_timestamp"])
		{
			throw new PlatformError("The receipt is not known to the platform", "RECEIPT_UNKNOWN");
		}
		Change(Receipt);
		Call.State.Write("receipts.json", Receipts);
		return true;
	}

	/// <summary>[]: base64 of a zip of the state folder's xaml/ files, or null when there are none.</summary>
	[Function("fetchXamlPackage")]
	public static JsonNode? FetchXamlPackage(PlatformCall Call)
	{
		Call.Device(Call.State.Devices());
		var Folder = Path.Combine(Call.State.Folder, "xaml");
		if (!Directory.Exists(Folder) || Directory.GetFiles(Folder).Length == 0)
		{
			return null;
		}
		using var Zip = new MemoryStream();
		ZipFile.CreateFromDirectory(Folder, Zip);
		return Convert.ToBase64String(Zip.ToArray());
	}
}
