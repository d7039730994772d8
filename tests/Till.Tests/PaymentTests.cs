/*
 * Runs the till's payment screens against scripted hardware: a card terminal and a receipt printer
 * run as subprocesses, a terminal written in the test, and a printer spool folder. Amounts are
 * typed in cents before a payment key is pressed. Results are read back from the order, from the
 * platform's receipts, or from what the scripts report. The tests follow a card payment through
 * refusal, cancellation and manual approval to a finished receipt, the timeout after a retry, the
 * finish screen's reprint, customer, invoice and mail, and the timing of the cash drawer.
 */
using Avalonia.Controls;
using CheckoutCore.Hardware;
using Avalonia.Headless.XUnit;
using Frontoffice;
using Frontoffice.GUI;
using Xunit;

namespace Till.Tests;

public class CardPaymentTests
{
	/// <summary>
	/// Types the amount and presses the card method, answering the question that comes on a
	/// totalled receipt, then returns the terminal window that opens. Totalled false is for a
	/// payment made before any total, where no question comes.
	/// </summary>
	static EFTTransactionWindow Paying(MainWindow Main, string Amount, bool Totalled = true)
	{
		Till.Type(Main, Amount);
		Sale.Press(Main, "Bancontact");
		if (Totalled)
		{
			// Bancontact has no transaction cost: the till still asks to accept 0.00.
			Sale.Answer<Platform.GUI.Messages.Confirm>("YesButton");
		}
		return Till.Shown<EFTTransactionWindow>();
	}

	[AvaloniaFact]
	public async Task ACardPaymentIsBookedOnlyWhenTheTerminalOrTheCashierApprovesIt()
	{
		using var Server = new PlatformServerFixture();
		using var Terminal = new Device("easyctep.py", "EFTTerminal", "IO_Drivers.EFTTerminals.EasyCTEP");
		// The terminal is tied to payment method 2, and its TerminalID driver field is filled in.
		Terminal.Settings.PaymentMethodId = 2;
		Terminal.Settings.AdditionalFields["TerminalID"] = "1234567";
		using var Printer = new Device("printer.py", "ReceiptPrinter", "IO_Drivers.ReceiptPrinters.EscPos");
		Printer.Settings.ReceiptFunctionsReceipt = true;
		// Receipts are not printed by themselves here.
		var Configurations = Path.Combine(Server.StateFolder, "tables", "POSConfigurations.json");
		File.WriteAllText(Configurations, File.ReadAllText(Configurations).Replace("\"config_autoPrintReceipt\": \"Y\"", "\"config_autoPrintReceipt\": \"N\""));
		var Main = await Sale.Started(1, [Terminal.Settings, Printer.Settings]);
		try
		{
			// The devices start in the background, so the sale waits until both subprocesses
			// report Started.
			Till.Until(() => CheckoutCore.Hardware.Connections.GetProcessState("easyctep.py") == IO_Tools.SubprocessState.Started, "the terminal");
			Till.Until(() => CheckoutCore.Hardware.Connections.GetProcessState("printer.py") == IO_Tools.SubprocessState.Started, "the printer");

			// Before a total, the card method takes a transaction of its own: a receipt of its own,
			// always printed.
			Paying(Main, "500", false);
			// Typing 500 means 5,00: the terminal reports the sale in cents, and the finish
			// window's ReturnAmount shows € 5,00.
			Terminal.WaitFor("approved SALE 500");
			Printer.WaitFor("cut");
			var Transfer = Till.Shown<ReceiptFinishWindow>();
			Assert.Equal("€ 5,00", Till.Text(Transfer, "ReturnAmount"));
			Till.Click(Transfer, "CloseButton");
			Till.Until(() => Till.PlatformReceipts(Server).Any(Receipt => (string?)Receipt["order_type"] == "EFTTRANSFER"), "the transfer receipt");

			Sale.Press(Main, "Croissant");
			Sale.Press(Main, "Totaal");

			// Refused by the card: closing the window books nothing.
			var Window = Paying(Main, "113");
			Till.Until(() => Window.FindControl<Button>("Retry")!.IsVisible, "the refusal");
			Assert.Equal("Geweigerd door de kaart", Till.Text(Window, "TransactionStatus"));
			Till.Click(Window, "Close");
			Till.Until(() => !Window.IsVisible, "the closed window");
			Assert.Empty(Sale.Order().order_payments);

			// No card presented: the cashier cancels, retries, cancels again and approves by hand.
			Window = Paying(Main, "114");
			Terminal.WaitFor("waiting");
			Till.Click(Window, "Cancel");
			Till.Until(() => Window.FindControl<Button>("Retry")!.IsVisible, "the cancellation");
			Assert.Equal("Geannuleerd door de klant", Till.Text(Window, "TransactionStatus"));
			Till.Click(Window, "Retry");
			Terminal.WaitFor("waiting");
			Till.Click(Window, "Cancel");
			// After the second cancellation the window also offers approval by hand, which books
			// 1,14 with that response text.
			Till.Until(() => Window.FindControl<Button>("ManualApprove")!.IsVisible, "the cancellation");
			Till.Click(Window, "ManualApprove");
			Till.Until(() => Sale.Order().order_payments.Count == 1, "the approved payment");
			Assert.Equal((1.14, "Handmatig goedgekeurd"), (Sale.Order().order_payments[0].payment_amount, Sale.Order().order_payments[0].payment_response));

			// The rest is approved by the terminal and finishes the receipt.
			var Order = Sale.Order().order_receiptNumber;
			// An empty amount pays what is left. The terminal reports 16 cents, so with 1,14
			// already paid the total was 1,30.
			Paying(Main, "");
			Terminal.WaitFor("approved SALE 16");
			Till.Shown<ReceiptFinishWindow>();
			var Payments = Receipts.LoadReceipt(Order).order_payments;
			// Payments[1] is the terminal's payment, after the manual one at index 0.
			Assert.Equal(("FINAL", "Bancontact"), (Receipts.LoadReceipt(Order).order_state, Payments[1].payment_cardBrandName));
		}
		finally
		{
			Sale.Done();
		}
	}
}

public class CardWindowTests
{
	/// <summary>A terminal that refuses its first sale after one and a half seconds, then never answers.</summary>
	sealed class SilentTerminal(string? Window) : IO_Drivers.Interfaces.IEFTTerminal
	{
		int Sales;
		public string? CustomWindow() => Window;
		public int Timeout() => 3;
		public bool SupportNegativeTransactions() => false;
		public void CancelCurrentTransaction() { }
		public void Transaction(double Amount, IO_Drivers.Interfaces.TransactionResponse Response, IO_Drivers.Interfaces.TransactionEvent Event)
		{
			// Sales counts every call. Only the first call (0 before the increment) schedules an
			// answer, a host error 1,5 seconds later on a thread-pool task; every later sale is
			// left unanswered.
			if (Sales++ == 0)
			{
				Task.Delay(1500).ContinueWith(_ => Response(new IO_Drivers.Interfaces.EFTResponseDetails { StatusCode = IO_Drivers.Interfaces.EFTStatusCode.HostError }));
			}
		}
	}

	[AvaloniaFact]
	public async Task ATerminalsOwnWindowIsFoundAndARetryCountsDownAnew()
	{
		using var Server = new PlatformServerFixture();
		await Till.Configured(new Platform.SettingsObject { DeviceDescription = "Kassa 1", ConfigurationId = 1, SaleZoneId = 1 });
		// The terminal names its window type; the till runs from another folder.
		var Folder = Environment.CurrentDirectory;
		// The directory changes only for the window lookup and is restored in the finally, before
		// the window is shown.
		Environment.CurrentDirectory = Path.GetTempPath();
		EFTTransactionWindow Window;
		try
		{
			// Passing the window's own full type name as the terminal's custom window checks that
			// the type is found by that name.
			Window = (EFTTransactionWindow)MainWindow.CreateEFTTransactionWindow(1.00, new SilentTerminal(typeof(EFTTransactionWindow).FullName));
		}
		finally
		{
			Environment.CurrentDirectory = Folder;
		}
		Window.Show();
		try
		{
			Till.Until(() => Window.FindControl<Button>("Retry")!.IsVisible, "the refusal");
			// Retried at once, while the refused sale's countdown still sleeps: the new sale gets
			// the terminal's whole timeout.
			var Retried = System.Diagnostics.Stopwatch.StartNew();
			Till.Click(Window, "Retry");
			Till.Until(() => Till.Text(Window, "TransactionStatus") == "De terminal antwoordt niet op tijd", "the timeout");
			// Timeout returns 3 seconds, and 2,9 allows for timer slack. This proves the countdown
			// restarted at the retry: had it kept running from the first sale, the timeout would
			// have come about 1,5 seconds after the retry.
			Assert.True(Retried.Elapsed >= TimeSpan.FromSeconds(2.9), "timed out after " + Retried.Elapsed);
		}
		finally
		{
			Till.CloseAll();
		}
	}
}

public class FinishScreenTests
{
	static HardwareDeviceObject DocumentPrinter(string Spool)
	{
		// Points printing at the spool folder and creates the Office printer's subfolder, where
		// printed documents land as files. The returned device prints invoices.
		Environment.SetEnvironmentVariable("WINSPOOL_DIR", Spool);
		Directory.CreateDirectory(Path.Combine(Spool, "Office"));
		return new HardwareDeviceObject
		{
			DeviceId = "office", DeviceType = "DocumentPrinter", Driver = "IO_Drivers.DocumentPrinters.PrinterClass",
			ConnectionType = "Printing", PrintingPrinter = "Office", DocumentFunctionsInvoice = true
		};
	}

	[AvaloniaFact]
	public async Task TheFinishScreenReprintsTakesACustomerAndPrintsAndMailsTheInvoice()
	{
		using var Server = new PlatformServerFixture();
		using var Printer = new Device("printer.py", "ReceiptPrinter", "IO_Drivers.ReceiptPrinters.EscPos");
		Printer.Settings.ReceiptFunctionsReceipt = true;
		var Spool = Directory.CreateTempSubdirectory("spool").FullName;
		var Main = await Sale.Started(1, [Printer.Settings, DocumentPrinter(Spool)]);
		try
		{
			Till.Until(() => CheckoutCore.Hardware.Connections.GetProcessState("printer.py") == IO_Tools.SubprocessState.Started, "the printer");
			// A croissant and milk with its deposit, 2,69 paid by card: the invoice is not cash-rounded.
			Sale.Press(Main, "Croissant");
			Till.Type(Main, "5412345000099\n");
			Sale.Press(Main, "Totaal");
			Till.Type(Main, "269");
			var Order = Sale.Order().order_receiptNumber;
			Sale.Press(Main, "Bancontact");
			var Finish = Till.Shown<ReceiptFinishWindow>();
			// Each print is recognised by the croissant line: the first comes from the payment
			// itself, the second from PrintReceipt.
			Printer.WaitFor("|    1 Croissant");
			Till.Click(Finish, "PrintReceipt");
			Printer.WaitFor("|    1 Croissant");

			Till.Click(Finish, "ChangeCustomerButton");
			Till.Click(CustomerTests.Recognised(Till.Shown<RelationWindow>(), "BE0412345614"), "SaveButton");
			Till.Until(() => Receipts.LoadReceipt(Order).order_relationId == 1, "the customer on the receipt");

			Till.Click(Finish, "PrintInvoiceButton");
			var Office = Path.Combine(Spool, "Office");
			Till.Until(() => Directory.GetFiles(Office).Length == 1, "the printed invoice");
			// Read as Latin1 so every byte of the PDF maps to one character and plain text inside
			// it can be searched.
			var Invoice = File.ReadAllText(Directory.GetFiles(Office)[0], System.Text.Encoding.Latin1);
			Assert.StartsWith("%PDF", Invoice);
			Assert.Contains("Brasserie Het Pleintje", Invoice);
			Assert.Contains("Totaal 2.69", Invoice);

			Till.Click(Finish, "MailInvoiceButton");
			var Address = Till.Shown<MailAddressWindow>();
			Assert.Equal("sofie@pleintje.example", Address.FindControl<TextBox>("MailAddress")!.Text);
			Till.Click(Address, "Continue");
			Assert.Equal("De factuur is verstuurd.", Sale.Answer<Platform.GUI.Messages.Message>("OkButton"));
			// The platform keeps sent mail as a JSON array in its outbox; Single fails unless
			// exactly one mail was sent.
			var Mail = Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(Path.Combine(Server.StateFolder, "outbox", "mails.json"))).Single();
			Assert.Equal("sofie@pleintje.example", (string?)Mail["to"]);
			Till.Click(Finish, "CloseButton");

			// The Ticket button prints the last receipt again; its barcode opens it.
			Sale.Press(Main, "Ticket");
			Printer.WaitFor("|    1 Croissant");
			// The receipt barcode is 263, then the date as yyMMdd, the receipt number padded to
			// four digits and the device id as three digits; receipt 7 on device 1 ends in
			// 0007001.
			Till.Type(Main, "263" + DateTime.Now.ToString("yyMMdd") + Order.PadLeft(4, '0') + Platform.PlatformAPI.DeviceId().ToString("000") + "\n");
			var Details = Till.Shown<ReceiptDetailsWindow>();
			Assert.Equal(Order, Till.Text(Details, "ReceiptNumber"));
			Assert.StartsWith("Brasserie Het Pleintje", Till.Text(Details, "RelationDetails"));
			Till.Click(Details, "CloseButton");
		}
		finally
		{
			Sale.Done();
		}
	}
}

public class DrawerTests
{
	[AvaloniaFact]
	public async Task TheDrawerIsTimedWhenOpenedByHandAndTheFinishScreenWaitsForItToClose()
	{
		using var Server = new PlatformServerFixture();
		using var Printer = new Device("printer.py", "ReceiptPrinter", "IO_Drivers.ReceiptPrinters.EscPos");
		using var Kitchen = new Device("printer.py", "ReceiptPrinter", "IO_Drivers.ReceiptPrinters.EscPos");
		Printer.Settings.ReceiptFunctionsReceipt = Printer.Settings.ReceiptFunctionsCashDrawer = Kitchen.Settings.ReceiptFunctionsReceipt = true;
		Kitchen.Settings.DeviceId = Kitchen.Settings.Description = "kitchen";
		var Main = await Sale.Started(1, [Printer.Settings, Kitchen.Settings]);
		try
		{
			// Both printers run the same script, so the second one is told apart by the device id
			// it was given, and its subprocess is awaited under that id.
			Till.Until(() => CheckoutCore.Hardware.Connections.GetProcessState("kitchen") == IO_Tools.SubprocessState.Started, "the printers");
			Sale.Press(Main, "Lade");
			Printer.WaitFor("drawer open");
			var Open = Till.Shown<OpenDrawerWindow>();
			Printer.CloseDrawer();
			Till.Until(() => !Open.IsVisible, "the drawer closed");
			// Opening the drawer is booked as a receipt of its own, the one with the last receipt
			// number.
			var Drawer = Frontoffice.Receipts.LoadReceipt(Frontoffice.Receipts.FetchActiveReceipts().LastReceiptNo.ToString());
			Assert.Equal(("DRAWER", "FINAL"), (Drawer.order_type, Drawer.order_state));
			Assert.True(Drawer.order_drawerTime > 0);

			// Two printers print receipts: the cashier picks the one with the drawer.
			Sale.Press(Main, "Croissant");
			Sale.Press(Main, "Totaal");
			Till.Type(Main, "200");
			var Order = Sale.Order().order_receiptNumber;
			Sale.Press(Main, "Contant");
			var Choice = Till.Shown<HardwareSelectWindow>();
			// Two printers print receipts, so the till asks which one to use. Row 0 must be the
			// printer with the drawer, because the drawer is expected to open on it.
			Choice.FindControl<DataGrid>("Devices")!.SelectedIndex = 0;
			Till.Click(Choice, "SelectButton");
			Printer.WaitFor("drawer open");
			var Finish = Till.Shown<ReceiptFinishWindow>();
			// The finish screen cannot be closed while the drawer is open, and it closes by itself
			// once the drawer is shut.
			Till.Until(() => !Finish.FindControl<Button>("CloseButton")!.IsEnabled, "the open drawer");
			Printer.CloseDrawer();
			Till.Until(() => !Finish.IsVisible, "the finish screen closing by itself");
			Assert.True(Frontoffice.Receipts.LoadReceipt(Order).order_drawerTime > 0);
		}
		finally
		{
			Sale.Done();
		}
	}
}
