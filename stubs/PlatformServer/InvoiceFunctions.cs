// Part of the platform stand-in: invoices for the receipts tills sync (receipts.json). An invoice
// is a receipt with a customer that got an invoice number: the number, date, amount and the amount
// still to be paid are kept on the stored receipt (order_invoiceNumber, order_invoiceDate,
// order_invoiceAmount, order_invoiceAmountPending). The document is a one-page PDF written here.
// Mailed invoices are not sent: they are kept in the state folder's outbox (mails.json and the PDF).
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

namespace PlatformServer;

public static class InvoiceFunctions
{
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
			var Year = DateTime.Now.Year.ToString();
			var Count = Receipts.Count(Other => ((string?)Other!["order_invoiceNumber"])?.StartsWith(Year + "-") == true);
			var Amount = (double?)Receipt["order_totals"]?["total_payRounded"] ?? (double?)Receipt["order_totals"]?["total_pay"] ?? 0;
			Receipt["order_invoiceNumber"] = $"{Year}-{Count + 1:0000}";
			Receipt["order_invoiceDate"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
			Receipt["order_invoiceAmount"] = Amount;
			Receipt["order_invoiceAmountPending"] = (string?)Receipt["order_requestedPaymentMoment"] == "ONACCOUNT" ? Amount : 0;
			Call.State.Write("receipts.json", Receipts);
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
