using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using AvaloniaTools;
using CheckoutCore.Hardware;
using Frontoffice;
using Frontoffice.GUI;
using Frontoffice.GUI.Theme;
using Newtonsoft.Json.Linq;
using Platform;
using Platform.GUI;
using Platform.GUI.Messages;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(Till.Tests.TillApp))]
// The till keeps its state in static fields and in the process's data folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Till.Tests;

/// <summary>The till's own application (App.axaml with all its includes), headless.</summary>
public class TillApp
{
	[ModuleInitializer]
	internal static void FreshDataFolder()
	{
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("till-tests").FullName);
	}

	// Each test sets the platform up anew. The clock thread of an earlier test's main screen (one
	// per main screen, it never ends) may make the UI dispatcher in between, before the headless
	// one is there: such a dispatcher runs no loop, so it is made again.
	public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions())
		.AfterPlatformServicesSetup(_ =>
		{
			if (!Dispatcher.UIThread.SupportsRunLoops)
			{
				typeof(Dispatcher).GetMethod("ResetForUnitTests", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null);
			}
		});
}

/// <summary>Drives the till's windows as a cashier does: buttons, keys and the screens that open.</summary>
public static class Till
{
	static readonly List<Window> Opened = new();

	static Till()
	{
		Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (Sender, Args) => Opened.Add((Window)Sender!));
	}

	// The till keeps its files in a folder named after the running program (testhost here).
	static string DataFile(string Name) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDomain.CurrentDomain.FriendlyName, Name);

	/// <summary>Runs the UI until the condition holds (30 s at most).</summary>
	public static void Until(Func<bool> Condition, string What)
	{
		var Deadline = DateTime.Now.AddSeconds(30);
		while (!Condition())
		{
			Assert.True(DateTime.Now < Deadline, "Timed out waiting for " + What + "; open: " + string.Join(", ", Opened.Where(Window => Window.IsVisible).Select(Window => Window.GetType().Name + " " + string.Join(" | ", Window.GetVisualDescendants().OfType<TextBlock>().Select(Block => Block.Text).Where(Text => !string.IsNullOrEmpty(Text)).Take(8)))));
			Dispatcher.UIThread.RunJobs();
			Thread.Sleep(20);
		}
	}

	/// <summary>The newest open window of the type, once it is shown.</summary>
	public static T Shown<T>() where T : Window
	{
		T? Found = null;
		Until(() => (Found = Opened.OfType<T>().LastOrDefault(Window => Window.IsVisible)) != null, typeof(T).Name);
		return Found!;
	}

	public static void Click(Window Window, string Name) => Click(Window.FindControl<Button>(Name)!);

	public static void Click(Button Button)
	{
		Button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
		Dispatcher.UIThread.RunJobs();
	}

	/// <summary>Taps the keypad buttons carrying these digits.</summary>
	public static void Keypad(Window Window, string Digits)
	{
		foreach (char Digit in Digits)
		{
			Click(Window.GetVisualDescendants().OfType<Button>().First(Button => Button.Tag as string == Digit.ToString()));
		}
	}

	/// <summary>Types on the keyboard of the window (digits, x, Return).</summary>
	public static void Type(Window Window, string Keys)
	{
		foreach (char Key in Keys)
		{
			var Pressed = Key == '\n' ? Avalonia.Input.Key.Return : Key == 'x' ? Avalonia.Input.Key.X : Avalonia.Input.Key.D0 + (Key - '0');
			Window.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Pressed });
			Dispatcher.UIThread.RunJobs();
		}
	}

	/// <summary>Presses a POS button of the main screen (found by its text) with the mouse.</summary>
	public static void Press(MainWindow Main, string Text)
	{
		var Button = Main.GetVisualDescendants().OfType<ThemeButton>().First(Button => Button.Text == Text && Button.IsEffectivelyVisible);
		var Point = Button.TranslatePoint(new Point(Button.Bounds.Width / 2, Button.Bounds.Height / 2), Main)!.Value;
		Main.MouseDown(Point, MouseButton.Left);
		Main.MouseUp(Point, MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
	}

	public static string Text(Window Window, string Name) => Window.FindControl<TextBlock>(Name)!.Text ?? "";

	/// <summary>A registered, synced till with the given settings, as the start-up leaves it.</summary>
	public static async Task Configured(SettingsObject Settings)
	{
		PlatformAPI.AppCredentials("YOUR_APP_ID", "YOUR_APP_SECRET");
		await PlatformAPI.RegisterDevice("100200", "MOLEN-2024", Settings.DeviceDescription);
		// The till's database file (Splash opens it once per process under the name Frontoffice).
		if (!Database.Database.ConnectionExists("Frontoffice") && !Database.Database.ConnectionExists("Tests"))
		{
			new Database.Drivers.Sqlite(DataFile("Frontoffice.db"), "Tests");
		}
		await DatabaseSynchronisation.SyncDatabase(true);
		Platform.Settings.SaveSettings(Settings);
		// What Splash loads before the main window opens.
		CheckoutCore.Currencies.LoadCurrencies();
		CheckoutCore.Currencies.SetDefaultCurrencyID((int)PlatformAPI.Settings["locationInformation"]!["currencyId"]!);
	}

	/// <summary>A till that has never started: no settings, an empty database.</summary>
	public static void Unconfigured()
	{
		Directory.CreateDirectory(DataFile(""));
		File.Delete(DataFile("Settings.json"));
		File.Delete(DataFile("DatabasePopulation.json"));
		File.Delete(DataFile("CurrentState.json"));
	}

	/// <summary>The receipts the platform received.</summary>
	public static JArray PlatformReceipts(PlatformServerFixture Server)
	{
		string File = Path.Combine(Server.StateFolder, "receipts.json");
		return System.IO.File.Exists(File) ? JArray.Parse(System.IO.File.ReadAllText(File)) : new JArray();
	}

	public static void CloseAll()
	{
		// A sync still running goes on with this test's UI thread, which the next test no longer
		// runs: it would never end and hold back every later one.
		var ReceiptSync = (SemaphoreSlim)typeof(Receipts).GetField("SyncLock", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
		Until(() => ReceiptSync.CurrentCount == 1 && !DatabaseSynchronisation.IsSyncing, "the syncs");
		foreach (var Window in Opened.Where(Window => Window.IsVisible).Reverse().ToList())
		{
			Window.Close();
		}
		Connections.Stop();
		Dispatcher.UIThread.RunJobs();
		// No receipt (open, unsynced or in training) is left to the next test and its platform.
		if (Receipts.TrainingModeActive)
		{
			Receipts.ToggleTrainingMode();
		}
		if (Directory.Exists(DataFile("Receipts")))
		{
			Directory.Delete(DataFile("Receipts"), true);
		}
		// A till has one main screen for its whole life: a closed one stays subscribed to the
		// scanner and keeps its auto-lock thread. It must take no scan of a later test and never
		// lock (a dialog over a closed window blocks the UI thread).
		var Scanned = typeof(CheckoutCore.Hardware.Implementations.BarcodeScanners).GetField("BarcodeScanned", BindingFlags.NonPublic | BindingFlags.Static)!;
		foreach (var Handler in ((Delegate?)Scanned.GetValue(null))?.GetInvocationList() ?? [])
		{
			if (Handler.Target is MainWindow Main && !Main.IsVisible)
			{
				typeof(MainWindow).GetField("LastUserInteraction", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(Main, DateTime.MaxValue);
				Scanned.SetValue(null, Delegate.Remove((Delegate?)Scanned.GetValue(null), Handler));
			}
		}
	}
}

public class StartUpTests
{
	[AvaloniaFact]
	public void AFreshTillRegistersSyncsAndAsksItsSettingsBeforeTheLogin()
	{
		using var Server = new PlatformServerFixture();
		Till.Unconfigured();
		try
		{
			var Splash = new Splash();
			Splash.Show();

			// Not registered with this platform: the registration comes first.
			var Register = Till.Shown<RegisterWindow>();
			Register.FindControl<TextBox>("CustomerNumber")!.Text = "100200";
			Register.FindControl<TextBox>("RegistrationCode")!.Text = "MOLEN-2024";
			Register.FindControl<TextBox>("DeviceDescription")!.Text = "Kassa 1";
			Till.Click(Register, "RegisterButton");

			// The empty database is synced, then the missing configuration is asked.
			var Settings = Till.Shown<SettingsWindow>();
			Assert.True(Settings.IsInitial);
			Assert.True(Platform.DatabaseSync.DatabasePopulated());
			Assert.Equal("Kassa 1", Settings.DeviceDescription.Text);
			Settings.Configuration.SelectedIndex = 1;
			Settings.SaleZone.SelectedIndex = 1;
			Till.Click(Settings, "Save");

			var Main = Till.Shown<MainWindow>();
			Till.Shown<LoginWindow>();
			Assert.False(Splash.IsVisible);
			Assert.Equal(1, Platform.Settings.FetchSettings().ConfigurationId);
			Assert.Equal("Buurtwinkel De Molen", Till.Text(Main, "Location"));
			Assert.False(Main.FindControl<TextBlock>("TrainingMode")!.IsEffectivelyVisible);
		}
		finally
		{
			Till.CloseAll();
		}
	}
}

public class CashSaleTests
{
	[AvaloniaFact]
	public async Task ACashierSellsByBarcodeAndIsPaidInCash()
	{
		using var Server = new PlatformServerFixture();
		using var PrinterPty = new PtyPair();
		using var Printer = PrinterPty.OpenDevice();
		using var ScannerPty = new PtyPair();
		using var Scanner = ScannerPty.OpenDevice();
		await Till.Configured(new SettingsObject
		{
			DeviceDescription = "Kassa 1", ConfigurationId = 1, SaleZoneId = 1,
			Hardware = [new HardwareDeviceObject
			{
				DeviceId = "printer", DeviceType = "ReceiptPrinter", Driver = "IO_Drivers.ReceiptPrinters.EscPos", ConnectionType = "RS232",
				RS232Port = PrinterPty.PosSide, RS232Baudrate = 9600, RS232Databits = 8, RS232Stopbits = 1, RS232Parity = "NONE",
				ReceiptFunctionsReceipt = true, AdditionalFields = new() { ["LineWidth"] = "42" }
			}, new HardwareDeviceObject
			{
				DeviceId = "scanner", DeviceType = "BarcodeScanner", Driver = "IO_Drivers.BarcodeScanners.Datalogic", ConnectionType = "RS232",
				RS232Port = ScannerPty.PosSide, RS232Baudrate = 9600, RS232Databits = 8, RS232Stopbits = 1, RS232Parity = "NONE",
				ScannerFunctionsArticles = true
			}]
		});
		try
		{
			var Main = new MainWindow();
			Main.Show();
			var Login = Till.Shown<LoginWindow>();
			Login.FindControl<DataGrid>("Accounts")!.SelectedIndex = 0;
			Till.Keypad(Login, "1234");
			Till.Until(() => Till.Text(Main, "CurrentAccount") == "Marie Peeters", "the login");
			Till.Until(() => Main.GetVisualDescendants().OfType<Button>().Any(Slot => Slot.Classes.Contains("Active")), "the receipt on screen");

			// A code no article has: the message the till has for it, nothing booked.
			Till.Type(Main, "4000000000000\n");
			var Unknown = Till.Shown<Alert>();
			Assert.Equal("Er is geen artikel met deze barcode.", Till.Text(Unknown, "MessageText"));
			Till.Click(Unknown, "OkButton");

			// Boerenbrood 3,20 typed, then 2 x a Croissant (1,30) the scanner reads: once the till
			// has enabled the scanner, its label arrives as the Datalogic sends it.
			Till.Type(Main, "5412345000013\n2x");
			await Task.Run(() => ReadUntil(Scanner, "E"));
			Scanner.Write("F5412345000020\r"u8);
			Scanner.Flush();
			Till.Until(() => Receipts.LoadReceipt(Receipts.FetchActiveReceipts().SelectedReceipt).order_totals.total_pay == 5.80, "the scanned croissants");
			var Order = Receipts.LoadReceipt(Receipts.FetchActiveReceipts().SelectedReceipt);

			Till.Press(Main, "Totaal");
			Till.Press(Main, "Contant");
			var Amount = Till.Shown<OpenPriceWindow>();
			Till.Keypad(Amount, "2000");
			Till.Click(Amount, "Enter");

			var Finish = Till.Shown<ReceiptFinishWindow>();
			Assert.Equal("€ 14,20", Till.Text(Finish, "ReturnAmount"));
			var Receipt = Receipts.LoadReceipt(Order.order_receiptNumber);
			Assert.Equal("FINAL", Receipt.order_state);
			Assert.Equal(20.00, Receipt.order_payments.Single().payment_amount);

			// The receipt printer received the receipt through the ESC/POS driver.
			var Printed = await Task.Run(() => ReadUntil(Printer, "Croissant"));
			Assert.Contains("Boerenbrood wit", Printed);

			// Closing the finish screen syncs the receipt to the platform; a new one is on screen.
			Till.Click(Finish, "CloseButton");
			Till.Until(() => Till.PlatformReceipts(Server).Count == 1, "the synced receipt");
			var Synced = Till.PlatformReceipts(Server).Single();
			Assert.Equal(Order.order_receiptNumber, (string?)Synced["order_receiptNumber"]);
			Assert.Equal(14.20, (double?)Synced["order_totals"]!["total_return"]);
			Assert.NotEqual(Order.order_receiptNumber, Receipts.FetchActiveReceipts().SelectedReceipt);
		}
		finally
		{
			Till.CloseAll();
		}
	}

	static string ReadUntil(Stream Device, string Text)
	{
		var Received = new StringBuilder();
		var Chunk = new byte[4096];
		while (!Received.ToString().Contains(Text))
		{
			int Read = Device.ReadAsync(Chunk).AsTask().WaitAsync(TimeSpan.FromSeconds(30)).GetAwaiter().GetResult();
			Received.Append(Encoding.Latin1.GetString(Chunk, 0, Read));
		}
		return Received.ToString();
	}
}
