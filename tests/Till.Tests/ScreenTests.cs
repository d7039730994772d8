/*
 * Checks main-screen flows that depend on who is logged in and on idle time. Helpers log in
 * through the login window and detect whether a button layer is open. One test has a cashier press
 * a management button, which asks for a manager: by login once per receipt, or by a scanned badge
 * on a new receipt. The other test fills every receipt slot, toggles training mode, locks and
 * auto-locks the screen, and logs out.
 */
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Frontoffice;
using Frontoffice.GUI;
using Frontoffice.GUI.Theme;
using Platform.GUI.Messages;
using Xunit;

namespace Till.Tests;

public class ScreenTests
{
	static void LogIn(string Pin)
	{
		var Login = Till.Shown<LoginWindow>();
		// Row 0 is the account this PIN belongs to. The helper returns only after the login window
		// has gone.
		Login.FindControl<DataGrid>("Accounts")!.SelectedIndex = 0;
		Till.Keypad(Login, Pin);
		Till.Until(() => !Login.IsVisible, "the login");
	}

	/// <summary>
	/// A layer counts as open when any theme overlay in the main window is visible.
	/// </summary>
	static bool LayerOpen(MainWindow Main) => Main.GetVisualDescendants().OfType<ThemeOverlay>().Any(Overlay => Overlay.IsVisible);

	[AvaloniaFact]
	public async Task ManagerButtonsAskAManagerLoginOrBadge()
	{
		using var Server = new PlatformServerFixture();
		using var Scanner = new Device("scanner.py", "BarcodeScanner", "IO_Drivers.BarcodeScanners.Datalogic");
		Scanner.Settings.ScannerFunctionsArticles = Scanner.Settings.ScannerFunctionsAccountIdentify = true;
		// Tom Janssens, a cashier, is logged in.
		var Main = await Sale.Started(2, [Scanner.Settings]);
		try
		{
			Sale.Press(Main, "Beheer");
			Assert.Equal("Manager vereist", Till.Text(Till.Shown<Confirm>(), "TitleText"));
			Sale.Answer<Confirm>("YesButton");
			LogIn("1234");
			Till.Until(() => LayerOpen(Main), "the manager's layer");
			Sale.Press(Main, "Sluiten");
			Till.Until(() => !LayerOpen(Main), "the layer closed");
			// The receipt has its manager now: no question the second time.
			Sale.Press(Main, "Beheer");
			Till.Until(() => LayerOpen(Main), "the manager's layer");
			Sale.Press(Main, "Sluiten");
			Till.Until(() => !LayerOpen(Main), "the layer closed");

			// On the next receipt the manager scans the badge instead.
			Till.Click(Main.FindControl<ThemeReceipt>("ReceiptLines")!.GetVisualDescendants().OfType<Button>().First(Button => Button.Name == "SlotAdd"));
			Till.Until(() => Receipts.FetchActiveReceipts().ActiveReceipts.Count == 2, "a new receipt");
			Sale.OnScreen(Main);
			// Waits until the scanner reports it is enabled before the badge is typed.
			Scanner.WaitFor("enabled");
			Sale.Press(Main, "Beheer");
			Till.Shown<Confirm>();
			Scanner.Type("F2690000000018");
			Till.Until(() => LayerOpen(Main), "the manager's layer");
		}
		finally
		{
			Sale.Done();
		}
	}

	[AvaloniaFact]
	public async Task SlotsTrainingLockAutoLockAndLogout()
	{
		using var Server = new PlatformServerFixture();
		var Main = await Sale.Started();
		try
		{
			var Slots = Main.FindControl<ThemeReceipt>("ReceiptLines")!;
			// Slot buttons are taken in their panel's order, so index 0 is the first receipt.
			Button Slot(int Index) => Slots.GetVisualDescendants().OfType<StackPanel>().First(Panel => Panel.Name == "SlotButtons").Children.OfType<Button>().ElementAt(Index);
			Sale.Press(Main, "Croissant");
			var First = Sale.Order().order_receiptNumber;
			for (var Count = 2; Count <= 5; Count++)
			{
				Till.Click(Slots.GetVisualDescendants().OfType<Button>().First(Button => Button.Name == "SlotAdd"));
				Till.Until(() => Receipts.FetchActiveReceipts().ActiveReceipts.Count == Count, "a new receipt");
			}
			// A sixth slot is refused, because five open receipts is the maximum.
			Till.Click(Slots.GetVisualDescendants().OfType<Button>().First(Button => Button.Name == "SlotAdd"));
			Assert.Equal("Er kunnen niet meer dan 5 tickets tegelijk open staan.", Sale.Answer<Alert>("OkButton"));
			Till.Until(() => Slots.GetVisualDescendants().OfType<StackPanel>().First(Panel => Panel.Name == "SlotButtons").Children.Count == 5, "five slots");
			Till.Click(Slot(0));
			Till.Until(() => Sale.Order().order_receiptNumber == First, "the first receipt again");
			Sale.OnScreen(Main);
			Assert.Equal("Croissant", Sale.Lines().Single().rule_description);

			// Training receipts are kept apart while the header says so.
			Sale.Press(Main, "Beheer");
			Sale.Press(Main, "Opleiding");
			Till.Until(() => Main.FindControl<Grid>("MainHeader")!.Classes.Contains("TrainingModeActive"), "training mode");
			Till.Until(() => Sale.Order().order_training == "Y", "a training receipt");
			Sale.Press(Main, "Opleiding");
			Till.Until(() => Sale.Order().order_receiptNumber == First, "the receipts again");
			Sale.Press(Main, "Sluiten");

			// The lock screen takes the cashier's PIN, and opens by itself after the idle time.
			Sale.Press(Main, "Vergrendelen");
			LogIn("1234");
			var LastInteraction = typeof(MainWindow).GetField("LastUserInteraction", BindingFlags.NonPublic | BindingFlags.Instance)!;
			// Moving the last interaction back by the full auto-lock time lets the idle check lock
			// the screen without waiting.
			LastInteraction.SetValue(Main, DateTime.Now.AddMinutes(-MainWindow.Configuration.config_autoBlock));
			Till.Shown<LoginWindow>();
			// The cashier is back (the main screen would get the focus).
			LastInteraction.SetValue(Main, DateTime.Now);
			LogIn("1234");

			Sale.Press(Main, "Afmelden");
			Till.Until(() => Till.Text(Main, "CurrentAccount") == "Niet aangemeld", "the logout");
			LogIn("1234");
			Till.Until(() => Till.Text(Main, "CurrentAccount") == "Marie Peeters", "the login");
		}
		finally
		{
			Sale.Done();
		}
	}
}
