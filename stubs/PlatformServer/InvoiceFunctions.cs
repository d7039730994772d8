// Part of the platform stand-in: the customer invoices (invoices.json: invoice number, date,
// customer and address, amount, what is still to be paid, and the payments made on it).
using System.Text.Json.Nodes;

namespace PlatformServer;

public static class InvoiceFunctions
{
	static JsonArray Invoices(PlatformCall Call) => (JsonArray)Call.State.Read("invoices.json", new JsonArray());

	/// <summary>[]: the invoices with an amount still to be paid, oldest first, without their payments.</summary>
	[Function("fetchUnpayedInvoices")]
	public static JsonNode? FetchUnpayedInvoices(PlatformCall Call)
	{
		Call.Device(Call.State.Devices());
		return new JsonArray(Invoices(Call).OfType<JsonObject>()
			.Where(Invoice => ((double?)Invoice["order_invoiceAmountPending"] ?? 0) > 0)
			.OrderBy(Invoice => (string?)Invoice["order_invoiceDate"])
			.Select(Invoice =>
			{
				var Copy = (JsonObject)Invoice.DeepClone();
				Copy.Remove("order_invoicePayments");
				return (JsonNode)Copy;
			}).ToArray());
	}

	/// <summary>
	/// [invoiceNumber, methodId, amount, accountId, eftReceipt, cardBrandName]: books a payment on
	/// an open invoice. What is paid beyond the amount pending is given back, so the payment counts
	/// for at most that amount. Answers the payment's number.
	/// </summary>
	[Function("addInvoicePayment")]
	public static JsonNode? AddInvoicePayment(PlatformCall Call)
	{
		var Device = Call.Device(Call.State.Devices());
		var All = Invoices(Call);
		var Invoice = All.OfType<JsonObject>().FirstOrDefault(Invoice => (string?)Invoice["order_invoiceNumber"] == Call.Text(0))
			?? throw new PlatformError("The invoice is not known to the platform", "INVOICE_UNKNOWN");
		var Pending = (double?)Invoice["order_invoiceAmountPending"] ?? 0;
		var Amount = (double)Call.Parameter(2)!;
		if (Pending <= 0 || Amount <= 0)
		{
			throw new PlatformError("Nothing is to be paid on this invoice", "INVOICE_PAID");
		}
		var Paid = Math.Min(Amount, Pending);
		var Payments = Invoice["order_invoicePayments"] as JsonArray ?? (JsonArray)(Invoice["order_invoicePayments"] = new JsonArray());
		Payments.Add(new JsonObject
		{
			["payment_timestamp"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
			["payment_methodId"] = Call.Parameter(1)?.DeepClone(),
			["payment_amount"] = Paid,
			["payment_tendered"] = Amount,
			["payment_accountId"] = Call.Parameter(3)?.DeepClone(),
			["payment_deviceId"] = Device["deviceId"]?.DeepClone(),
			["payment_response"] = Call.Parameters.Count > 4 ? Call.Parameter(4)?.DeepClone() : null,
			["payment_cardBrandName"] = Call.Parameters.Count > 5 ? Call.Parameter(5)?.DeepClone() : null
		});
		Invoice["order_invoiceAmountPending"] = Math.Round(Pending - Paid, 2);
		Call.State.Write("invoices.json", All);
		return Payments.Count;
	}
}
