// Part of the platform stand-in: the customer invoices (invoices.json: invoice number, date,
// customer and address, amount, what is still to be paid, and the payments made on it). A till
// invoices a receipt with a customer that it synced (receipts.json): the invoice's number and date
// are kept on the stored receipt too. The document is a one-page PDF written here. Mailed invoices
// are not sent: they are kept in the state folder's outbox (mails.json and the PDF).
using System.Globalization;
using System.Text;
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

	/// <summary>[receiptNumber, deviceId, timestamp]: {invoice_invoiceNumber, invoice_document (base64 PDF)}.</summary>
	[Function("fetchInvoiceForReceipt")]
	public static JsonNode? FetchInvoiceForReceipt(PlatformCall Call)
	{
		var Receipt = Invoiced(Call);
		return new JsonObject { ["invoice_invoiceNumber"] = Receipt["order_invoiceNumber"]!.DeepClone(), ["invoice_document"] = Convert.ToBase64String(Document(Call, Receipt)) };
	}

	/// <summary>[receiptNumber, deviceId, timestamp, mailAddress]: {invoice_invoiceNumber}; the mail goes to the outbox.</summary>
	[Function("mailInvoiceForReceipt")]
	public static JsonNode? MailInvoiceForReceipt(PlatformCall Call)
	{
		var Receipt = Invoiced(Call);
		var Number = (string)Receipt["order_invoiceNumber"]!;
		var Outbox = (JsonArray)Call.State.Read(Path.Combine("outbox", "mails.json"), new JsonArray());
		var File = Path.Combine("outbox", $"invoice-{Number}-{Outbox.Count + 1}.pdf");
		Directory.CreateDirectory(Path.Combine(Call.State.Folder, "outbox"));
		System.IO.File.WriteAllBytes(Path.Combine(Call.State.Folder, File), Document(Call, Receipt));
		Outbox.Add(new JsonObject { ["to"] = Call.Text(3), ["subject"] = "Factuur " + Number, ["invoiceNumber"] = Number, ["attachment"] = File, ["sent"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
		Call.State.Write(Path.Combine("outbox", "mails.json"), Outbox);
		return new JsonObject { ["invoice_invoiceNumber"] = Number };
	}

	/// <summary>The stored receipt asked for, invoiced now unless it was before.</summary>
	static JsonObject Invoiced(PlatformCall Call)
	{
		var Device = Call.Device(Call.State.Devices());
		var Receipts = (JsonArray)Call.State.Read("receipts.json", new JsonArray());
		var DeviceId = (int?)Call.Parameter(1) ?? (int?)Device["deviceId"];
		var Receipt = Receipts.OfType<JsonObject>().FirstOrDefault(Receipt => (string?)Receipt["order_receiptNumber"] == Call.Text(0) && (int?)Receipt["order_deviceId"] == DeviceId && (string?)Receipt["order_timestamp"] == (string?)Call.Parameter(2))
			?? throw new PlatformError("The receipt is not known to the platform", "RECEIPT_UNKNOWN");
		if ((string?)Receipt["order_relationType"] is not ("RELATION" or "DEFINED"))
		{
			throw new PlatformError("An invoice needs a receipt with a customer", "INVOICE_NO_CUSTOMER");
		}
		if (Receipt["order_invoiceNumber"] == null)
		{
			var All = Invoices(Call);
			var Year = "F" + DateTime.Now.Year;
			var Count = All.Count(Other => ((string?)Other!["order_invoiceNumber"])?.StartsWith(Year + "-") == true);
			// What the receipt came to: its total, cash-rounded only by the payment that settled it
			// with a rounding method (payment_rounded).
			var Rounded = (Receipt["order_payments"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Where(Payment => (string?)Payment["payment_success"] != "N").Sum(Payment => (double?)Payment["payment_rounded"] ?? 0);
			var Amount = Math.Round(((double?)Receipt["order_totals"]?["total_pay"] ?? 0) + Rounded, 2);
			Receipt["order_invoiceNumber"] = $"{Year}-{Count + 1:0000}";
			Receipt["order_invoiceDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			Receipt["order_invoiceAmount"] = Amount;
			Receipt["order_invoiceAmountPending"] = (string?)Receipt["order_requestedPaymentMoment"] == "ONACCOUNT" ? Amount : 0;
			Call.State.Write("receipts.json", Receipts);
			// The invoice itself, with the customer's address as the receipt holds it.
			var Invoice = new JsonObject { ["order_invoicePayments"] = new JsonArray() };
			foreach (var Field in Receipt.Where(Field => Field.Key.StartsWith("order_invoice")))
			{
				Invoice[Field.Key] = Field.Value?.DeepClone();
			}
			All.Add(Invoice);
			Call.State.Write("invoices.json", All);
		}
		return Receipt;
	}

	/// <summary>The invoice as a one-page PDF: the shop, the customer, the lines and the total.</summary>
	static byte[] Document(PlatformCall Call, JsonObject Receipt)
	{
		string Text(string Field) => (string?)Receipt[Field] ?? "";
		string Money(JsonNode? Value) => ((double?)Value ?? 0).ToString("0.00", CultureInfo.InvariantCulture);
		var Lines = new List<string>
		{
			(string?)Call.State.Platform()["locationInformation"]?["companyname"] ?? "",
			"Factuur " + Text("order_invoiceNumber") + "  " + Text("order_invoiceDate")[..10],
			"Ticket " + Text("order_receiptNumber"),
			"",
			Text("order_invoiceCompanyname"),
			string.Join(" ", new[] { Text("order_invoiceFirstname"), Text("order_invoiceInsertion"), Text("order_invoiceLastname") }.Where(Part => Part != "")),
			(Text("order_invoiceStreet") + " " + Text("order_invoiceHousenumber")).Trim(),
			(Text("order_invoiceZipcode") + " " + Text("order_invoiceCity")).Trim(),
			Text("order_invoiceVat"),
			""
		};
		foreach (var Rule in Receipt["order_parts"]?.AsArray().SelectMany(Part => Part!["part_rules"]?.AsArray() ?? new JsonArray()) ?? [])
		{
			Lines.Add($"{Rule!["rule_amount"]} x {Rule["rule_description"]}  {Money(Rule["rule_total"])}");
		}
		Lines.Add("");
		Lines.Add("Totaal " + Money(Receipt["order_invoiceAmount"]));
		return Pdf(Lines);
	}

	/// <summary>A PDF of one A4 page with the lines in Helvetica, top to bottom.</summary>
	static byte[] Pdf(List<string> Lines)
	{
		string Escaped(string Line) => Line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
		var Content = "BT /F1 11 Tf 50 790 Td 15 TL\n" + string.Concat(Lines.Select(Line => "(" + Escaped(Line) + ") '\n")) + "ET";
		var Objects = new[]
		{
			"<< /Type /Catalog /Pages 2 0 R >>",
			"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
			"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
			"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
			$"<< /Length {Encoding.Latin1.GetByteCount(Content)} >>\nstream\n{Content}\nendstream"
		};
		var Pdf = new StringBuilder("%PDF-1.4\n");
		var Offsets = new List<int>();
		for (var Index = 0; Index < Objects.Length; Index++)
		{
			Offsets.Add(Encoding.Latin1.GetByteCount(Pdf.ToString()));
			Pdf.Append($"{Index + 1} 0 obj\n{Objects[Index]}\nendobj\n");
		}
		var Xref = Encoding.Latin1.GetByteCount(Pdf.ToString());
		Pdf.Append($"xref\n0 {Objects.Length + 1}\n0000000000 65535 f \n");
		Offsets.ForEach(Offset => Pdf.Append($"{Offset:0000000000} 00000 n \n"));
		Pdf.Append($"trailer\n<< /Size {Objects.Length + 1} /Root 1 0 R >>\nstartxref\n{Xref}\n%%EOF\n");
		return Encoding.Latin1.GetBytes(Pdf.ToString());
	}
}
