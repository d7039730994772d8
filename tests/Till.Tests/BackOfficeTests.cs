/*
 * Drives the till's Avalonia windows headlessly through the back-office flows: searching sold
 * receipts, the day report, paying an open invoice in cash, and counting the drawer. BackOffice
 * bundles the steps the tests repeat: configuring and starting the till, logging in on the first
 * account with the keypad, selling barcodes for cash until the receipt reaches the
 * PlatformServerFixture, opening the manager layer, dismissing alerts and tapping controls with
 * the mouse. Each test creates its own server fixture, opens the till with BackOffice.Open, and
 * calls BackOffice.Done in a finally block, so a failure still leaves the next test at the login.
 * The assertions read both the controls and the JSON state files the fixture writes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Frontoffice;
using Frontoffice.GUI;
using Newtonsoft.Json.Linq;
using Platform;
using Platform.GUI.Messages;
using Xunit;

namespace Till.Tests;

/// <summary>A started till with the manager logged in, and the sales it has synced.</summary>
public static class BackOffice
{
	/// <summary>
	/// When no settings are given, the till is configured as configuration 1 in sale zone 1.
	/// Setting the account id to 0 before the main window is shown makes it open the login window.
	/// The method returns only after the account name is shown and a slot button carries the Active
	/// class, which is taken as the receipt being on screen.
	/// </summary>
	public static async Task<MainWindow> Open(SettingsObject? Settings = null)
	{
		await Till.Configured(Settings ?? new SettingsObject { DeviceDescription = "Kassa 1", ConfigurationId = 1, SaleZoneId = 1 });
		CurrentState.SetAccountId(0);
		var Main = new MainWindow();
		Main.Show();
		var Login = Till.Shown<LoginWindow>();
		Login.FindControl<DataGrid>("Accounts")!.SelectedIndex = 0;
		Till.Keypad(Login, "1234");
		Till.Until(() => Till.Text(Main, "CurrentAccount") == "Marie Peeters", "the login");
		Till.Until(() => Main.GetVisualDescendants().OfType<Button>().Any(Slot => Slot.Classes.Contains("Active")), "the receipt on screen");
		return Main;
	}

	/// <summary>Closes the till and logs the cashier out, so the next test starts at the login.</summary>
	public static void Done()
	{
		// The account id is reset after the windows close, so the next Open starts logged out.
		Till.CloseAll();
		CurrentState.SetAccountId(0);
	}

	/// <summary>Sells the typed barcodes, paid in cash with the amount in cents; the receipt reaches the platform.</summary>
	public static void SellInCash(MainWindow Main, PlatformServerFixture Server, string Barcodes, string Cents)
	{
		// The count is taken before the sale, so the final wait passes only when this sale's
		// receipt has been added on the platform.
		int Synced = Till.PlatformReceipts(Server).Count;
		Till.Type(Main, Barcodes);
		// Cents is typed as an amount in cents: "1000" pays 10,00.
		Till.Press(Main, "Totaal");
		Till.Press(Main, "Contant");
		var Amount = Till.Shown<OpenPriceWindow>();
		Till.Keypad(Amount, Cents);
		Till.Click(Amount, "Enter");
		Till.Click(Till.Shown<ReceiptFinishWindow>(), "CloseButton");
		Till.Until(() => Till.PlatformReceipts(Server).Count == Synced + 1, "the synced receipt");
	}

	/// <summary>Presses a button of the manager layer, opening the layer first when it is shut.</summary>
	public static void Manage(MainWindow Main, string Button)
	{
		// A ThemeButton counts as shown only when it is effectively visible and laid out with a
		// nonzero width, because a closed layer can still hold the button.
		bool Shown() => Main.GetVisualDescendants().OfType<Frontoffice.GUI.Theme.ThemeButton>().Any(Shown => Shown.Text == Button && Shown.IsEffectivelyVisible && Shown.Bounds.Width > 0);
		if (!Shown())
		{
			Till.Press(Main, "Beheer");
		}
		Till.Until(Shown, "the manager layer");
		// Hit testing uses the rendered scene: the opened layer is drawn before it is pressed.
		AvaloniaHeadlessPlatform.ForceRenderTimerTick();
		Dispatcher.UIThread.RunJobs();
		Till.Press(Main, Button);
	}

	/// <summary>
	/// The cast throws InvalidCastException if the grid is bound to a different collection type
	/// than the caller names.
	/// </summary>
	public static T Rows<T>(DataGrid Grid) where T : class => (T)Grid.ItemsSource!;

	/// <summary>
	/// Waits for an Alert, checks its message against Expected, and dismisses it with OK.
	/// </summary>
	public static void Ok(string Expected)
	{
		var Alert = Till.Shown<Alert>();
		Assert.Equal(Expected, Till.Text(Alert, "MessageText"));
		Till.Click(Alert, "OkButton");
	}

	/// <summary>Clicks the control with the mouse, as a cashier taps it.</summary>
	public static void Tap(Window Window, Control Control)
	{
		// A render tick and the queued jobs bring the bounds up to date before the control's
		// centre is turned into window coordinates.
		AvaloniaHeadlessPlatform.ForceRenderTimerTick();
		Dispatcher.UIThread.RunJobs();
		var Point = Control.TranslatePoint(new Point(Control.Bounds.Width / 2, Control.Bounds.Height / 2), Window)!.Value;
		Window.MouseDown(Point, MouseButton.Left);
		Window.MouseUp(Point, MouseButton.Left);
		// Running the jobs again lets the click handlers finish before the caller continues.
		Dispatcher.UIThread.RunJobs();
	}
}

public class HistoryAndReportTests
{
	[AvaloniaFact]
	public async Task TheManagerFindsASoldReceiptByArticleAndDayAndSeesTheDayReport()
	{
		using var Server = new PlatformServerFixture();
		var Main = await BackOffice.Open();
		try
		{
			// The first sale holds the croissant and adds up to 5,80, which the search and the
			// report below both expect; the second sale only adds another receipt to the history.
			BackOffice.SellInCash(Main, Server, "5412345000013\n2x5412345000020\n", "1000");
			BackOffice.SellInCash(Main, Server, "5412345000099\n", "500");
			// Index 0 is the first receipt synced, which is the first sale.
			string Number = (string)Till.PlatformReceipts(Server)[0]["order_receiptNumber"]!;

			Till.Press(Main, "Historiek");
			var History = Till.Shown<HistoryWindow>();
			Assert.True(History.FindControl<StackPanel>("HasSerialNumbers")!.IsVisible);
			Till.Click(History, "Search");
			BackOffice.Ok("Vul minstens één zoekveld in.");

			// The article comes from the search window the box opens when it is tapped.
			BackOffice.Tap(History, History.FindControl<ArticleSearchBox>("ArticleId")!);
			var Search = Till.Shown<SearchArticlesWindow>();
			Assert.True(Search.FindControl<Button>("NoneButton")!.IsVisible);
			Search.Results.SelectedItem = ((IEnumerable<CheckoutCore.DAO.ArticlesSimplifiedDAO>)Search.Results.ItemsSource!).Single(Article => Article.article_description == "Croissant");
			Till.Click(Search, "Select");
			Till.Until(() => History.FindControl<ArticleSearchBox>("ArticleId")!.Text == "Croissant", "the chosen article");
			// The article together with today's date narrows the search to the first sale alone.
			History.FindControl<Platform.CalendarDatePicker>("Timestamp")!.SelectedDate = DateTime.Today;
			Till.Click(History, "Search");
			var Results = History.FindControl<DataGrid>("Results")!;
			Till.Until(() => Results.ItemsSource != null, "the search results");
			var Found = BackOffice.Rows<CheckoutCore.DAO.OrdersDAO[]>(Results);
			Assert.Equal(Number, Found.Single().order_receiptNumber);

			// The button under the calendar clears the date again.
			var Picker = History.FindControl<Platform.CalendarDatePicker>("Timestamp")!;
			// Focusing the text box opens the picker's popup; the wait ends when its child is the
			// StackPanel that holds the calendar and the single button.
			Picker.GetVisualDescendants().OfType<TextBox>().First().Focus();
			var Popup = Picker.GetVisualDescendants().OfType<Avalonia.Controls.Primitives.Popup>().First();
			Till.Until(() => Popup.IsOpen && Popup.Child is StackPanel, "the calendar");
			var None = ((StackPanel)Popup.Child!).Children.OfType<Button>().Single();
			// Render ticks are forced until the button has been laid out, so its centre is a real
			// point.
			Till.Until(() => { AvaloniaHeadlessPlatform.ForceRenderTimerTick(); return None.Bounds.Width > 0; }, "the none button");
			// The popup has a top level of its own, so the click is sent there and not to the
			// history window.
			var Root = TopLevel.GetTopLevel(None)!;
			var Point = None.TranslatePoint(new Point(None.Bounds.Width / 2, None.Bounds.Height / 2), Root)!.Value;
			Root.MouseDown(Point, MouseButton.Left);
			Root.MouseUp(Point, MouseButton.Left);
			Till.Until(() => Picker.SelectedDate == null, "the cleared date");

			// A customer no receipt has: nothing found.
			History.FindControl<TextBox>("Customer")!.Text = "Claes";
			Till.Click(History, "Search");
			// A search with no match still binds an empty array, so Length can be read on it.
			Till.Until(() => BackOffice.Rows<CheckoutCore.DAO.OrdersDAO[]>(Results).Length == 0, "an empty result");
			History.FindControl<TextBox>("Customer")!.Text = "";
			Till.Click(History, "Search");
			Till.Until(() => BackOffice.Rows<CheckoutCore.DAO.OrdersDAO[]>(Results).Length == 1, "the receipt again");

			// Opening a receipt is disabled until a result row is selected.
			Assert.False(History.FindControl<Button>("OpenReceipt")!.IsEnabled);
			Results.SelectedIndex = 0;
			Till.Click(History, "OpenReceipt");
			var Details = Till.Shown<ReceiptDetailsWindow>();
			Assert.Equal(Number, Till.Text(Details, "ReceiptNumber"));
			Assert.Equal("Marie Peeters", Till.Text(Details, "Account"));
			Till.Until(() =>
			{
				AvaloniaHeadlessPlatform.ForceRenderTimerTick();
				// The total is looked up by name among the visual descendants, with a render tick
				// on every try, until it shows 5,80 with a nonzero width.
				return Details.GetVisualDescendants().OfType<TextBlock>().Any(Block => Block.Name == "TotalAmount" && Block.Text == "€ 5,80" && Block.Bounds.Width > 0);
			}, "the receipt's total shown");
			Till.Click(Details, "CloseButton");
			Till.Click(History, "Close");

			// The day report: bread and croissants in the shop zone, milk in food; nothing ordered.
			BackOffice.Manage(Main, "Dagrapport");
			var Report = Till.Shown<ReportWindow>();
			var Grid = Report.FindControl<DataGrid>("Report")!;
			// Fewer rows fit than the report has: the rows shown still get their styles.
			Grid.MaxHeight = 60;
			Till.Until(() => Grid.ItemsSource != null, "the report");
			var Rows = BackOffice.Rows<List<ReportRecord>>(Grid);
			Assert.Equal(["Brood & banket", "Voeding", "Totaal"], Rows.Select(Row => Row.department_description));
			// Zone 1 holds the whole 5,80 of the first sale, and zone 2 has nothing.
			Assert.Equal(5.80, Rows[0].department_saleZones["zone_1"]);
			Assert.Equal(0, Rows[0].department_saleZones["zone_2"]);
			// The total row must equal the sum of the two department rows, compared to 2 decimals.
			Assert.Equal(5.80 + Rows[1].department_total, Rows[2].department_total, 2);
			Assert.Equal(4, Grid.Columns.Count);
			Till.Until(() =>
			{
				AvaloniaHeadlessPlatform.ForceRenderTimerTick();
				return Grid.GetVisualDescendants().OfType<DataGridCell>().Any(Cell => Cell.Classes.Contains("EmptyCurrency"));
			}, "the empty amounts marked");
		}
		finally
		{
			BackOffice.Done();
		}
	}
}

public class DrawerAndInvoiceTests
{
	[AvaloniaFact]
	public async Task AnInvoiceIsPaidInCashAndTheDrawerIsCounted()
	{
		using var Server = new PlatformServerFixture();
		// The printer device is driven by EscPos; enabling the receipt and cash drawer functions
		// makes a cash sale open the drawer.
		using var Printer = new Device("printer.py", "ReceiptPrinter", "IO_Drivers.ReceiptPrinters.EscPos");
		Printer.Settings.ReceiptFunctionsReceipt = Printer.Settings.ReceiptFunctionsCashDrawer = true;
		var Main = await BackOffice.Open(new SettingsObject { DeviceDescription = "Kassa 1", ConfigurationId = 1, SaleZoneId = 1, Hardware = [Printer.Settings] });
		try
		{
			BackOffice.SellInCash(Main, Server, "5412345000013\n", "2000");
			// WaitFor blocks until the device reports the state, and CloseDrawer shuts the drawer
			// as a cashier would.
			Printer.WaitFor("drawer open");
			Printer.CloseDrawer();
			Printer.WaitFor("drawer closed");

			// An open invoice of 17,50 paid with 20,00 in cash: 2,50 back; the window closes when
			// the drawer is shut, and the invoice is settled.
			BackOffice.Manage(Main, "Factuur betalen");
			var Invoices = Till.Shown<UnpayedInvoicesWindow>();
			var List = Invoices.FindControl<DataGrid>("UnpayedInvoices")!;
			Till.Until(() => List.ItemsSource != null, "the open invoices");
			Assert.Equal(["F2024-0031", "F2024-0035"], BackOffice.Rows<List<UnpayedInvoiceRecord>>(List).Select(Invoice => Invoice.invoice_invoiceNumber));
			Assert.Equal("An van Damme", BackOffice.Rows<List<UnpayedInvoiceRecord>>(List)[1].invoice_relation);
			List.SelectedIndex = 1;
			Till.Click(Invoices, "StartPayment");
			var Payment = Till.Shown<InvoicePaymentWindow>();
			// With no payment method chosen and no amount entered, adding the payment is refused
			// with an alert.
			Till.Click(Payment, "AddPaymentButton");
			BackOffice.Ok("De betaling kon niet worden geregistreerd.");
			AvaloniaTools.ComboBoxHelper.SelectByItem(Payment.FindControl<ComboBox>("PaymentMethod")!, 1);
			// 2000 is 20,00 against 17,50 still due, so 2,50 shows as change and the return label
			// appears.
			Till.Keypad(Payment, "2000");
			Assert.True(Payment.FindControl<TextBlock>("ReturnLabel")!.IsVisible);
			Assert.Equal("€ 2,50", Payment.FindControl<TextBox>("RemainingAmount")!.Text);
			Till.Click(Payment, "AddPaymentButton");
			// The payment window waits with its close button shown until the drawer opens and is
			// shut again.
			Printer.WaitFor("drawer open");
			Assert.True(Payment.CloseButton.IsVisible);
			Printer.CloseDrawer();
			Till.Until(() => !Payment.IsVisible, "the window closing with the drawer");
			Till.Until(() => BackOffice.Rows<List<UnpayedInvoiceRecord>>(List).Count == 1, "the list without the paid invoice");
			Till.Click(Invoices, "Close");

			// The drawer: 150,00 start + 3,20 bread + 17,50 invoice in cash; the Bancontact part
			// paid on the invoice before (25,00) is a total of its own.
			BackOffice.Manage(Main, "Kas tellen");
			var Drawers = Till.Shown<DrawersWindow>();
			var DrawerList = Drawers.FindControl<DataGrid>("Drawers")!;
			Till.Until(() => DrawerList.ItemsSource != null, "the drawers");
			// 150,00 + 3,20 + 17,50 = 170,70, compared to 2 decimals.
			Assert.Equal(170.70, BackOffice.Rows<List<DrawersRecord>>(DrawerList).Single().drawer_currentContents, 2);
			Till.Click(Drawers, "StartCount");
			var Count = Till.Shown<DrawersCountWindow>();
			Assert.Equal("170,70", Count.ExpectedAmount.Text);

			// Counted: 1 x 50 euro, 1 roll of 2 euro (50,00) and 1 x 20 euro.
			TextBox Box(string Name) => Count.GetVisualDescendants().OfType<TextBox>().Single(Box => Box.Name == Name);
			Box("Amount12").Focus();
			Till.Keypad(Count, "1");
			Box("Rolls_8").Focus();
			Till.Keypad(Count, "1");
			Box("Amount11").Focus();
			Till.Keypad(Count, "1");
			// 50,00 + 50,00 + 20,00 = 120,00 counted, and 120,00 - 170,70 = -50,70.
			Assert.Equal("120,00", Count.CountingAmount.Text);
			Assert.Equal("-50,70", Count.DifferenceAmount.Text);

			// Taking out more than is in the drawer is refused; 2 x 20 euro is taken out.
			Till.Click(Count, "DisposeModeButton");
			// Switching to dispose mode starts with empty entry boxes.
			Assert.Equal("", Box("Amount12").Text);
			Box("Amount13").Focus();
			Till.Keypad(Count, "2");
			Till.Click(Count, "Finalize");
			BackOffice.Ok("Er kan niet meer afgeroomd worden dan er in de lade zit.");
			Till.Click(Count, "Clear");
			Box("Amount11").Focus();
			// After Clear, two of the Amount11 denomination (2 x 20 euro) are taken out: 120,00 -
			// 40,00 = 80,00 left in the drawer.
			Till.Keypad(Count, "2");
			Assert.Equal("80,00", Count.EndAmount.Text);

			// The summary asks the card payments: 25,00 as expected.
			Till.Click(Count, "SummaryModeButton");
			Till.Keypad(Count, "2500");
			// The card row is found by payment method id 2 in the row's Tag.
			var CardRow = Count.TotalList.Children.OfType<StackPanel>().Single(Row => ((DrawersRecordTotals)Row.Tag!).total_paymentMethodId == 2);
			Assert.Equal("25,00", CardRow.Children.OfType<TextBox>().ElementAt(1).Text);
			Assert.Equal("0,00", CardRow.Children.OfType<TextBox>().ElementAt(3).Text);
			// The card total counted matches what was expected, so the overall difference stays
			// the cash difference of -50,70.
			Assert.Equal("-50,70", Count.GrandTotalDifference.Text);
			Till.Click(Count, "Finalize");
			Till.Until(() => !Count.IsVisible, "the finished count");

			// The fixture's drawers.json must show the 80,00 left as the start contents, with one
			// count of 120,00 and 25,00 counted for card payments.
			var Drawer = JArray.Parse(File.ReadAllText(Path.Combine(Server.StateFolder, "drawers.json"))).Single();
			Assert.Equal(80.0, (double)Drawer["drawer_startContents"]!);
			Assert.Equal(120.0, (double)Drawer["drawer_counts"]!.Single()["count_counted"]!);
			Assert.Equal(25.0, (double)Drawer["drawer_counts"]!.Single()["count_totals"]![0]!["payment_counted"]!);
			Till.Until(() => BackOffice.Rows<List<DrawersRecord>>(DrawerList).Single().drawer_currentContents == 80.0, "the drawer after its count");
		}
		finally
		{
			BackOffice.Done();
		}
	}
}
