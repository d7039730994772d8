using System.Diagnostics;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using AvaloniaTools;
using CheckoutCore.DAO;
using CheckoutCore.Hardware;
using CheckoutCore.Hardware.Implementations;
using Frontoffice;
using Frontoffice.GUI;
using Frontoffice.GUI.Theme;
using Platform;
using Platform.GUI.Messages;
using Xunit;

namespace Till.Tests;

/// <summary>A till started on the seed with a cashier logged in, and what its receipt holds.</summary>
public static class Sale
{
	/// <summary>The main screen as a restart leaves it: the account logged in (0: none), a fresh receipt.</summary>
	public static async Task<MainWindow> Started(int Account = 1, HardwareDeviceObject[]? Hardware = null, Action<MainWindow>? BeforeShow = null)
	{
		await Till.Configured(new SettingsObject { DeviceDescription = "Kassa 1", ConfigurationId = 1, SaleZoneId = 1, Hardware = [.. Hardware ?? []] });
		Receipts.Reset();
		CurrentState.SetAccountId(Account);
		var Main = new MainWindow();
		BeforeShow?.Invoke(Main);
		Main.Show();
		if (Account > 0)
		{
			OnScreen(Main);
		}
		return Main;
	}

	/// <summary>Closes the till and logs out.</summary>
	public static void Done()
	{
		CurrentState.SetAccountId(0);
		Till.CloseAll();
	}

	/// <summary>Presses a POS button once the drawn screen has it (a layer just opened is not drawn yet).</summary>
	public static void Press(MainWindow Main, string Text)
	{
		Till.Until(() =>
		{
			AvaloniaHeadlessPlatform.ForceRenderTimerTick();
			var Button = Main.GetVisualDescendants().OfType<ThemeButton>().FirstOrDefault(Button => Button.Text == Text && Button.IsEffectivelyVisible);
			var Point = Button?.TranslatePoint(new Point(Button.Bounds.Width / 2, Button.Bounds.Height / 2), Main);
			return Point != null && (Main.InputHitTest(Point.Value) as Visual)?.GetSelfAndVisualAncestors().Contains(Button) == true;
		}, Text);
		Till.Press(Main, Text);
	}

	public static OrdersDAO Order() => Receipts.LoadReceipt(Receipts.FetchActiveReceipts().SelectedReceipt);

	public static List<OrdersRulesDAO> Lines() => Order().order_parts.SelectMany(Part => Part.part_rules).ToList();

	/// <summary>Taps the receipt line with this text (or of this kind) on the main screen.</summary>
	public static void Select(MainWindow Main, string Description) => Select(Main, Line => Line.rule_description == Description);

	public static void Select(MainWindow Main, Predicate<ReceiptLine> Which)
	{
		// The receipt selects its last line a moment after it is drawn: the choice must stay.
		var Grid = Main.FindControl<ThemeReceipt>("ReceiptLines")!.GetVisualDescendants().OfType<DataGrid>().First();
		var Kept = 0;
		Till.Until(() =>
		{
			if (Grid.SelectedItem is ReceiptLine Line && Which(Line))
			{
				return ++Kept > 10;
			}
			Kept = 0;
			Grid.SelectedIndex = Grid.ItemsSource!.Cast<ReceiptLine>().ToList().FindIndex(Which);
			return false;
		}, "the line selected");
	}

	/// <summary>Waits until the main screen shows the receipt the store has selected.</summary>
	public static void OnScreen(MainWindow Main) => Till.Until(() => Main.GetVisualDescendants().OfType<Button>().Any(Slot => Slot.Classes.Contains("Active") && (string?)Slot.Tag == Receipts.FetchActiveReceipts().SelectedReceipt), "the receipt on screen");

	public static double Total() => Order().order_totals.total_pay ?? 0;

	/// <summary>Types into the text boxes of the window, in order.</summary>
	public static void Fill(Window Window, params string[] Texts)
	{
		var Boxes = Window.GetVisualDescendants().OfType<OnScreenKeyBoardTextBox>().ToList();
		for (var Index = 0; Index < Texts.Length; Index++)
		{
			Boxes[Index].Text = Texts[Index];
		}
	}

	/// <summary>Answers the message on top (Alert, Confirm or Message) with the named button and gives its text.</summary>
	public static string Answer<T>(string Button) where T : Window
	{
		var Message = Till.Shown<T>();
		var Text = Till.Text(Message, "MessageText");
		Till.Click(Message, Button);
		return Text;
	}
}

/// <summary>A device of stubs/Devices played on the device side of a pty pair the till opens over RS232.</summary>
public sealed class Device : IDisposable
{
	readonly PtyPair Pty = new();
	readonly Process Script;
	public readonly HardwareDeviceObject Settings;
	int Opens;

	public Device(string Script, string DeviceType, string Driver)
	{
		var Info = new ProcessStartInfo("python3") { RedirectStandardInput = true, RedirectStandardOutput = true };
		Info.ArgumentList.Add(Path.Combine(Suite.Root, "stubs", "Devices", Script));
		Info.ArgumentList.Add(Pty.DeviceSide);
		this.Script = Process.Start(Info)!;
		WaitFor("ready");
		Settings = new HardwareDeviceObject
		{
			DeviceId = Script, DeviceType = DeviceType, Driver = Driver, Description = Script, ConnectionType = "RS232",
			RS232Port = Pty.PosSide, RS232Baudrate = 9600, RS232Databits = 8, RS232Stopbits = 1, RS232Parity = "NONE"
		};
		CashDrawers.DrawerOpened += Opened;
	}

	void Opened(object Sender, DrawerEventArgs Args)
	{
		if (Args.Device.DeviceId == Settings.DeviceId)
			Interlocked.Increment(ref Opens);
	}

	/// <summary>
	/// Shuts the kicked drawer once the till has read it open from the sensor: a drawer shut before
	/// the till's first look is one it still waits to see open.
	/// </summary>
	public void CloseDrawer()
	{
		Till.Until(() => Opens > 0, "the till to see the drawer open");
		Interlocked.Decrement(ref Opens);
		Type("close");
	}

	/// <summary>What a person does at the device.</summary>
	public void Type(string Line)
	{
		Script.StandardInput.WriteLine(Line);
		Script.StandardInput.Flush();
	}

	/// <summary>Reads the device's report lines until one starts with the text (the UI keeps running meanwhile).</summary>
	public void WaitFor(string Start)
	{
		var Found = Task.Run(() => { string? Line; while ((Line = Script.StandardOutput.ReadLine()) != null && !Line.StartsWith(Start)) { } });
		Till.Until(() => Found.IsCompleted, "the device to report " + Start);
	}

	/// <summary>The device goes silent (its line stays).</summary>
	public void Stop()
	{
		if (!Script.HasExited)
		{
			Script.Kill();
			Script.WaitForExit();
		}
	}

	public void Dispose()
	{
		CashDrawers.DrawerOpened -= Opened;
		Stop();
		Pty.Dispose();
	}
}

public class ArticleJobTests
{
	[AvaloniaFact]
	public async Task SearchAddsTheChosenArticleAndInfoShowsOneWithoutBookingIt()
	{
		using var Server = new PlatformServerFixture();
		var Main = await Sale.Started();
		try
		{
			Sale.Press(Main, "Zoeken");
			var Search = Till.Shown<SearchArticlesWindow>();
			var Keywords = Search.FindControl<TextBox>("Keywords")!;
			Keywords.Text = "crois";
			Keywords.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyUpEvent, Key = Key.S });
			Assert.Equal("Croissant", Assert.Single(Search.Results.ItemsSource!.Cast<ArticlesSimplifiedDAO>()).article_description);
			Search.Results.SelectedIndex = 0;
			Till.Click(Search, "Select");
			Till.Until(() => Sale.Lines().Any(Line => Line.rule_description == "Croissant"), "the croissant");

			Sale.Press(Main, "Info");
			Till.Type(Main, "5412345000013\n");
			var Info = Till.Shown<ArticleInfoWindow>();
			Assert.Equal(("Boerenbrood wit", "Brood & banket"), (Till.Text(Info, "Description"), Till.Text(Info, "Department")));
			Till.Click(Info, "CloseButton");
			Assert.Single(Sale.Lines());
		}
		finally
		{
			Sale.Done();
		}
	}
}

public class LineWindowTests
{
	[AvaloniaFact]
	public async Task DescriptionsSerialsTextAndOpenPricesAreAskedAndTheRequiredOnesEnforced()
	{
		using var Server = new PlatformServerFixture();
		var Main = await Sale.Started();
		try
		{
			// The cake asks two descriptions, both required.
			Sale.Press(Main, "Taart");
			var Descriptions = Till.Shown<DescriptionsWindow>();
			Sale.Fill(Descriptions, "Happy birthday");
			Till.Click(Descriptions, "Continue");
			Assert.Equal("Vul alle verplichte omschrijvingen in.", Sale.Answer<Alert>("OkButton"));
			Sale.Fill(Descriptions, "Happy birthday", "Chocolade");
			Till.Click(Descriptions, "Continue");
			Till.Until(() => Sale.Lines().Count == 1, "the cake");
			Assert.Equal(["Happy birthday", "Chocolade"], Sale.Lines()[0].rule_extraDescriptions.Select(Line => Line.description_description));

			// Two USB sticks ask a serial each.
			Till.Type(Main, "2x");
			Sale.Press(Main, "Usb-stick");
			var Serials = Till.Shown<SerialsWindow>();
			Sale.Fill(Serials, "SN-1");
			Till.Click(Serials, "Continue");
			Assert.Equal("Vul alle verplichte serienummers in.", Sale.Answer<Alert>("OkButton"));
			Sale.Fill(Serials, "SN-1", "SN-2");
			Till.Click(Serials, "Continue");
			Till.Until(() => Sale.Lines().Count == 2, "the sticks");
			Assert.Equal(["SN-1", "SN-2"], Sale.Lines()[1].rule_serials.Select(Serial => Serial.serial_serial));

			// "Diversen" asks its price, its own description and one optional description.
			Sale.Press(Main, "Diversen");
			var Price = Till.Shown<OpenPriceWindow>();
			Till.Keypad(Price, "1250");
			Till.Click(Price, "Enter");
			var Description = Till.Shown<TextRuleWindow>();
			Sale.Fill(Description, "Batterijen");
			Till.Click(Description, "Continue");
			Till.Click(Till.Shown<DescriptionsWindow>(), "Continue");
			Till.Until(() => Sale.Lines().Count == 3, "the department line");
			Assert.Equal(("Batterijen", 12.50), (Sale.Lines()[2].rule_description, Sale.Lines()[2].rule_total));

			// An open price for an article, then a text line.
			Sale.Press(Main, "Open prijs");
			Sale.Press(Main, "Diverse artikelen");
			Price = Till.Shown<OpenPriceWindow>();
			Till.Keypad(Price, "350");
			Till.Click(Price, "Enter");
			Till.Until(() => Sale.Lines().Count == 4, "the open price");
			Assert.Equal(3.50, Sale.Lines()[3].rule_total);
			Sale.Press(Main, "Tekstregel");
			var Text = Till.Shown<TextRuleWindow>();
			Sale.Fill(Text, "Levering vrijdag");
			Till.Click(Text, "Continue");
			Till.Until(() => Sale.Lines().Count == 5, "the text line");
			Assert.Equal(("TEXT", "Levering vrijdag"), (Sale.Lines()[4].rule_type, Sale.Lines()[4].rule_description));
		}
		finally
		{
			Sale.Done();
		}
	}
}

public class WeightTests
{
	[AvaloniaFact]
	public async Task TheScaleWeighsAndAFailedOrSilentScaleFallsBackToTheKeypad()
	{
		using var Server = new PlatformServerFixture();
		using var Scale = new Device("scale.py", "WeightScale", "IO_Drivers.WeightScales.Dialog06");
		Scale.Settings.WeightUnitId = 2;
		var Main = await Sale.Started(1, [Scale.Settings]);
		try
		{
			Till.Until(() => Connections.GetProcessState("scale.py") == IO_Tools.SubprocessState.Started, "the scale");
			Scale.Type("1.255");
			Scale.WaitFor("plate");
			Sale.Press(Main, "Kaas jong");
			Till.Until(() => Sale.Lines().Count == 1, "the weighed cheese");
			// 1.255 kg on the plate less the article's tare.
			Assert.Equal(1.25, Sale.Lines()[0].rule_weight);

			// Still moving: the cashier weighs by hand and cancels.
			Scale.Type("~0.800");
			Scale.WaitFor("plate");
			Sale.Press(Main, "Kaas jong");
			Assert.Equal("Het gewicht is nog niet stabiel.", Sale.Answer<Confirm>("NoButton"));
			Till.Click(Till.Shown<ManualWeightWindow>(), "Cancel");

			// No answer within five seconds: the window gives up and the weight is typed.
			Scale.Stop();
			Sale.Press(Main, "Kaas jong");
			Assert.Equal("De weegschaal antwoordt niet.", Sale.Answer<Confirm>("NoButton"));
			var Manual = Till.Shown<ManualWeightWindow>();
			Till.Keypad(Manual, "500");
			Till.Click(Manual, "Enter");
			Till.Until(() => Sale.Lines().Count == 2, "the typed weight");
			Assert.Equal(0.5, Sale.Lines()[1].rule_weight);
		}
		finally
		{
			Sale.Done();
		}
	}
}

public class DiscountAndCorrectionTests
{
	[AvaloniaFact]
	public async Task DiscountsCorrectionsPriceLevelAndCancelChangeTheReceipt()
	{
		using var Server = new PlatformServerFixture();
		var Main = await Sale.Started();
		try
		{
			Till.Type(Main, "3x");
			Sale.Press(Main, "Croissant");
			Sale.Press(Main, "Boerenbrood");
			Till.Until(() => Sale.Total() == 7.10, "3 croissants and a bread");

			Sale.Select(Main, "Croissant");
			Sale.Press(Main, "Korting 10%");
			Till.Until(() => Sale.Total() == 6.71, "10 % off the croissants");

			// The manager's layer: 0.20 off the bread, then 1.51 off the receipt, both typed in their window.
			Sale.Press(Main, "Beheer");
			Sale.Select(Main, "Boerenbrood wit");
			Sale.Press(Main, "Korting bedrag");
			var Discount = Till.Shown<ManualDiscountWindow>();
			Till.Keypad(Discount, "20");
			Till.Click(Discount, "Continue");
			Till.Until(() => Sale.Total() == 6.51, "0.20 off the bread");
			Sale.Press(Main, "Ticketkorting bedrag");
			Discount = Till.Shown<ManualDiscountWindow>();
			Till.Keypad(Discount, "151");
			Till.Click(Discount, "Continue");
			Till.Until(() => Sale.Total() == 5.00, "1.51 off the receipt");
			Sale.Press(Main, "Sluiten");
			Assert.False(Main.GetVisualDescendants().OfType<ThemeOverlay>().Any(Overlay => Overlay.IsVisible));
			Assert.Equal(("AMOUNT", 1.51), (Sale.Order().order_discountType, Sale.Order().order_discountAmount));

			Till.Type(Main, "10");
			Sale.Press(Main, "Ticketkorting");
			Till.Until(() => Sale.Order().order_discountType == "PERCENTAGE", "10 % off the receipt");
			Assert.Equal(10, Sale.Order().order_discountAmount);

			Sale.Select(Main, "Boerenbrood wit");
			Sale.Press(Main, "Correctie");
			Till.Until(() => Sale.Lines().Single(Line => Line.rule_description == "Boerenbrood wit").rule_amount == 0, "the bread corrected");

			Sale.Press(Main, "Horecaprijs");
			Till.Until(() => Sale.Order().order_pricelevel == 2, "the horeca prices");
			// 3 croissants at 1.10, 10 % off the line and 10 % off the receipt.
			Assert.Equal(2.67, Sale.Total());

			// Subtotal, total and a payment, each corrected again.
			Sale.Press(Main, "Subtotaal");
			Sale.Select(Main, Line => Line.rule_type == ReceiptLineType.Subtotal);
			Sale.Press(Main, "Correctie");
			Till.Until(() => Sale.Order().order_parts.Last().part_locked == "N", "the subtotal corrected");
			Sale.Press(Main, "Totaal");
			Sale.Select(Main, Line => Line.rule_type == ReceiptLineType.Total);
			Sale.Press(Main, "Correctie");
			Till.Until(() => Sale.Order().order_locked == "N", "the total corrected");
			Sale.Press(Main, "Totaal");
			Till.Type(Main, "100");
			Sale.Press(Main, "Contant");
			Till.Until(() => Sale.Order().order_payments.Count == 1, "a payment of 1.00");
			Sale.Select(Main, Line => Line.rule_type == ReceiptLineType.Payment);
			Sale.Press(Main, "Correctie");
			Till.Until(() => Sale.Order().order_payments.Count == 0, "the payment corrected");

			// Cancelling asks first; the cancelled receipt is finished and a new one started.
			var Cancelled = Sale.Order().order_receiptNumber;
			Sale.Press(Main, "Annuleren");
			Assert.Equal("Het hele ticket annuleren?", Sale.Answer<Confirm>("YesButton"));
			Till.Until(() => Receipts.LoadReceipt(Cancelled).order_cancelled == "Y" && Sale.Order().order_receiptNumber != Cancelled, "the cancelled receipt");
		}
		finally
		{
			Sale.Done();
		}
	}
}

public class DepositTests
{
	[AvaloniaFact]
	public async Task FixedSearchedAndFreeDepositsAreBookedFromTheDepositLayer()
	{
		using var Server = new PlatformServerFixture();
		var Main = await Sale.Started();
		try
		{
			Sale.Press(Main, "Leeggoed");
			Sale.Press(Main, "Flesje");
			Till.Until(() => Sale.Total() == 0.10, "a bottle's deposit");
			Assert.False(Main.GetVisualDescendants().OfType<ThemeOverlay>().Any(Overlay => Overlay.IsVisible));

			Sale.Press(Main, "Leeggoed");
			Sale.Press(Main, "Leeggoed zoeken");
			var Search = Till.Shown<SearchDepositWindow>();
			var Keywords = Search.FindControl<TextBox>("Keywords")!;
			Keywords.Text = "bak";
			Keywords.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyUpEvent, Key = Key.K });
			Search.Results.SelectedIndex = 0;
			Till.Click(Search, "AddButton");
			Till.Until(() => Sale.Total() == 4.00, "a crate's deposit");

			Sale.Press(Main, "Leeggoed");
			Sale.Press(Main, "Vrije retour");
			var Price = Till.Shown<OpenPriceWindow>();
			Till.Keypad(Price, "150");
			Till.Click(Price, "Enter");
			Till.Until(() => Sale.Total() == 2.50, "1.50 deposit returned");
		}
		finally
		{
			Sale.Done();
		}
	}
}
