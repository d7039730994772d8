/*
 * Tests the manager's settings screen and the device editor on a back-office till, against a fake
 * platform server whose state folder holds its tables and registered devices. The settings test
 * runs a plain sync and a full one, the full sync also resetting open receipts at the platform's
 * request. It then adds, edits and deletes a network customer display, waits on a running sync,
 * and saves the till's name and dark mode. The device-editor tests open the window as a dialog
 * over a given device list, check the drivers, ports and choices each device type offers and the
 * port conflicts it refuses, and read the saved device from the dialog's result.
 */
using System.Text.Json.Nodes;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using AvaloniaTools;
using CheckoutCore.Hardware;
using Frontoffice;
using Frontoffice.GUI;
using Platform;
using Platform.GUI;
using Platform.GUI.Messages;
using Xunit;

namespace Till.Tests;

public class SettingsTests
{
	/// <summary>
	/// Finds a button by the text shown anywhere inside it. The first match wins, so the texts
	/// searched for must be unique.
	/// </summary>
	static Button Labelled(Window Window, string Text) => Window.GetVisualDescendants().OfType<Button>().First(Button => Button.GetVisualDescendants().OfType<TextBlock>().Any(Block => Block.Text == Text));

	static void Choose(ComboBox Box, string Tag) => ComboBoxHelper.SelectByTag(Box, Tag);

	static ComboBox Combo(Window Window, string Name) => Window.FindControl<ComboBox>(Name)!;

	[AvaloniaFact]
	public async Task TheManagerSyncsChangesTheDevicesAndRenamesTheTill()
	{
		using var Server = new PlatformServerFixture();
		var Main = await BackOffice.Open();
		try
		{
			// An open receipt with a line; the platform asks this till to drop its open orders.
			Till.Type(Main, "5412345000013\n");
			// The barcode plus Enter adds a line and so opens a receipt; its number is kept to
			// check the reset later.
			string Open = Receipts.FetchActiveReceipts().SelectedReceipt;
			var Devices = JsonNode.Parse(File.ReadAllText(Path.Combine(Server.StateFolder, "devices.json")))!.AsObject();
			// devices.json holds a single device, this till, and its orderReset flag asks the till
			// to drop its open orders.
			Devices.Single().Value!["orderReset"] = true;
			File.WriteAllText(Path.Combine(Server.StateFolder, "devices.json"), Devices.ToJsonString());

			BackOffice.Manage(Main, "Instellingen");
			var Settings = Till.Shown<SettingsWindow>();
			Assert.False(Settings.FindControl<Border>("HorecaSettings")!.IsVisible);
			// Opening a Horeca host while none is selected does nothing (the host list is the
			// window's once the Horeca module is licensed).
			typeof(SettingsWindow).GetField("HorecaHosts", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.SetValue(Settings, Settings.FindControl<DataGrid>("HorecaHosts"));
			Settings.HandleHorecaHostWindow(Settings, new Avalonia.Interactivity.RoutedEventArgs());
			Avalonia.Threading.Dispatcher.UIThread.RunJobs();

			// A plain sync, then a full one that also resets the open receipts.
			Settings.LastDatabaseSync.Text = "";
			Till.Click(Labelled(Settings, "Synchroniseren"));
			Till.Until(() => Settings.LastDatabaseSync.Text != "", "the last sync time");
			Till.Click(Labelled(Settings, "Volledig opnieuw"));
			Till.Click(Till.Shown<Confirm>(), "YesButton");
			Till.Until(() => !Receipts.FetchActiveReceipts().ActiveReceipts.Contains(Open), "the reset of the open receipts");

			// A customer display on the network is added, renamed and removed again.
			Settings.Hardware.SelectedIndex = 0;
			Till.Click(Settings, "EditHardware");
			var Device = Till.Shown<DeviceWindow>();
			Choose(Combo(Device, "DeviceType"), "CustomerDisplay");
			// Choosing the type picks its driver, which fills the description and a single driver
			// field.
			Assert.Equal("CD5220 Line Display", Device.FindControl<TextBox>("Description")!.Text);
			Assert.Equal("Tekens per regel", Device.FindControl<StackPanel>("DriverFields")!.Children.OfType<TextBlock>().Single().Text);
			Choose(Combo(Device, "ConnectionType"), "TCP");
			Device.FindControl<TextBox>("PortDetails_TCPHostname")!.Text = "127.0.0.1";
			Device.FindControl<TextBox>("PortDetails_TCPPort")!.Text = "9100";
			Till.Click(Device, "Save");
			Till.Until(() => Settings.Hardware.ItemsSource!.Cast<HardwareDeviceObject>().Count() == 2, "the new device");
			var Added = Settings.Hardware.ItemsSource!.Cast<HardwareDeviceObject>().First();
			Assert.Equal(("CustomerDisplay", "TCP", 9100), (Added.DeviceType, Added.ConnectionType, Added.TCPPort));

			Settings.Hardware.SelectedIndex = 0;
			Till.Click(Settings, "EditHardware");
			Device = Till.Shown<DeviceWindow>();
			Assert.Equal("127.0.0.1", Device.FindControl<TextBox>("PortDetails_TCPHostname")!.Text);
			Device.FindControl<TextBox>("Description")!.Text = "Display toonbank";
			Till.Click(Device, "Save");
			Till.Until(() => Settings.Hardware.ItemsSource!.Cast<HardwareDeviceObject>().First().Description == "Display toonbank", "the renamed device");
			Settings.Hardware.SelectedIndex = 0;
			Till.Click(Settings, "EditHardware");
			Till.Click(Till.Shown<DeviceWindow>(), "Delete");
			Till.Until(() => Settings.Hardware.ItemsSource!.Cast<HardwareDeviceObject>().Single().DeviceId == "NEW", "the list without the device");

			// Leaving while a sync runs waits for it; cancelling that wait keeps the till open.
			DatabaseSync.IsSyncing = true;
			Till.Click(Settings, "Exit");
			Till.Click(Till.Shown<AwaitDatabaseWindow>(), "CancelButton");
			DatabaseSync.IsSyncing = false;
			Assert.True(Settings.IsVisible);

			// The name is required; a new one is also the device's name at the platform. Dark mode
			// darkens the dialogs' cards as well, under their light text.
			Settings.DeviceDescription.Text = "";
			Till.Click(Settings, "Save");
			BackOffice.Ok("Vul de naam van de kassa in.");
			Settings.DeviceDescription.Text = "Kassa toonbank";
			// A refused rename shows the platform's message.
			var DevicesFile = Path.Combine(Server.StateFolder, "devices.json");
			var Known = File.ReadAllText(DevicesFile);
			// An empty object leaves this device unknown to the platform, so the rename is refused
			// with the platform's message. The file is restored for the save that follows.
			File.WriteAllText(DevicesFile, "{}");
			Till.Click(Settings, "Save");
			BackOffice.Ok("This device is not registered with the platform");
			File.WriteAllText(DevicesFile, Known);
			Choose(Combo(Settings, "DarkMode"), "ON");
			Till.Click(Settings, "Save");
			Till.Until(() => !Settings.IsVisible, "the saved settings");
			Till.Until(() => !Main.GetVisualDescendants().OfType<Frontoffice.GUI.Theme.ThemeOverlay>().Any(Overlay => Overlay.IsVisible), "the closed manager layer");
			// Dark cards have a red channel below half, 0x80.
			Till.Until(() => ((Avalonia.Media.ISolidColorBrush)Main.FindResource("ThemeCardBrush")!).Color.R < 0x80, "dark cards in dark mode");
			Assert.Equal("Kassa toonbank", Platform.Settings.FetchSettings().DeviceDescription);
			var Registered = JsonNode.Parse(File.ReadAllText(Path.Combine(Server.StateFolder, "devices.json")))!.AsObject().Single().Value!;
			Assert.Equal("Kassa toonbank", (string?)Registered["description"]);
		}
		finally
		{
			BackOffice.Done();
		}
	}

	[AvaloniaFact]
	public async Task TheWaitForASyncClosesWhenTheSyncEndsOnItsOwnThread()
	{
		using var Server = new PlatformServerFixture();
		var Main = await BackOffice.Open();
		try
		{
			// ShowDialog returns a task that completes with the window's result. The sync runs on
			// a thread-pool thread, and the window must notice the sync's end there and close with
			// false.
			var Wait = WindowHelper.CreateWindow<AwaitDatabaseWindow>();
			var Closed = Wait.ShowDialog<bool>(Main);
			var Sync = Task.Run(() => DatabaseSynchronisation.SyncDatabase(false));
			Till.Until(() => Closed.IsCompleted, "the wait to close");
			Assert.False(Closed.Result);
			// Awaited so that an exception thrown by the sync fails the test.
			await Sync;
		}
		finally
		{
			BackOffice.Done();
		}
	}

	[AvaloniaFact]
	public async Task TheDeviceWindowOffersTheDriversPortsAndChoicesOfEachKindAndRefusesConflicts()
	{
		using var Server = new PlatformServerFixture();
		var Spool = Directory.CreateTempSubdirectory("till-spool").FullName;
		Directory.CreateDirectory(Path.Combine(Spool, "Bon"));
		Directory.CreateDirectory(Path.Combine(Spool, "Etiket"));
		Environment.SetEnvironmentVariable("WINSPOOL_DIR", Spool);
		var Main = await BackOffice.Open();
		// The existing device whose ports the editor must avoid: CTEP TCP port 9000 and shared
		// port 9500.
		var Terminal = new HardwareDeviceObject
		{
			DeviceId = "terminal", DeviceType = "EFTTerminal", Driver = "IO_Drivers.EFTTerminals.EasyCTEP", ConnectionType = "CTEP",
			CTEPConnectionType = "TCP", CTEPTCPPort = 9000, CTEPRS232Port = "/dev/ttyUSB7", RS232Port = "", USBDevice = "", Share = true, SharePort = 9500
		};
		try
		{
			var Shown = WindowHelper.CreateWindow<DeviceWindow>().AllDevices([Terminal]);
			var Result = Shown.ShowDialog<HardwareDeviceObject>(Main);
			var Device = Till.Shown<DeviceWindow>();
			// Reads a combo's items as strings: the tag of a ComboBoxItem, otherwise the item's
			// ToString.
			string[] Items(string Name) => Combo(Device, Name).Items.Select(Item => Item is ComboBoxItem Plain ? (string)Plain.Tag! : Item!.ToString()!).ToArray();

			// A scanner needs a function; a shared port may not be one another device listens on.
			Assert.Equal(["Datalogic Barcode Scanner"], Items("Driver"));
			Till.Click(Device, "Save");
			BackOffice.Ok("Kies minstens één functie van de scanner.");
			Device.FindControl<CheckBox>("ScannerFunctionsArticles")!.IsChecked = true;
			Choose(Combo(Device, "ShareConnection"), "Y");
			// 9000 is the terminal's CTEP port, so sharing on it is refused.
			Device.FindControl<TextBox>("ShareConnection_Port")!.Text = "9000";
			Till.Click(Device, "Save");
			BackOffice.Ok("Deze poort wordt al door een ander apparaat gebruikt.");

			// Printers come from the printing helper, the label printer's from its maker's SDK.
			Choose(Combo(Device, "DeviceType"), "DocumentPrinter");
			Choose(Combo(Device, "ConnectionType"), "Printing");
			// The printer names are the spool subfolders created above.
			Assert.Equal(["Bon", "Etiket"], Combo(Device, "PortDetails_PrintingPrinter").Items.Select(Item => ComboBoxHelperValue(Item)));
			Choose(Combo(Device, "DeviceType"), "StickerPrinter");
			Choose(Combo(Device, "ConnectionType"), "RS232");
			// Switching to RS232 and back reloads the printer list for the sticker printer. The
			// list is waited for because it may fill later.
			Choose(Combo(Device, "ConnectionType"), "Printing");
			Till.Until(() => Combo(Device, "PortDetails_PrintingPrinter").Items.Select(Item => ComboBoxHelperValue(Item)).SequenceEqual(["Bon", "Etiket"]), "the label printers");

			// A scale chooses its unit; a terminal its payment method, its fields and its port.
			Choose(Combo(Device, "DeviceType"), "WeightScale");
			Assert.NotEmpty(Combo(Device, "WeightUnitId").Items);
			Choose(Combo(Device, "DeviceType"), "EFTTerminal");
			Assert.Equal(["Bancontact", "Contant", "Kredietkaart", "Op rekening"], Combo(Device, "PaymentMethodId").Items.Cast<ComboBoxItemPair>().Select(Pair => Pair.Label));
			ComboBoxHelper.SelectByItem(Combo(Device, "Driver"), "IO_Drivers.EFTTerminals.EasyCTEP");
			var Fields = Device.FindControl<StackPanel>("DriverFields")!;
			Assert.Equal("Terminal-ID", Fields.Children.OfType<TextBlock>().Single().Text);
			Fields.Children.OfType<TextBox>().Single().Text = "00009001";
			ComboBoxHelper.SelectByItem(Combo(Device, "PaymentMethodId"), 2);
			Choose(Combo(Device, "ConnectionType"), "CTEP");
			Choose(Combo(Device, "ShareConnection"), "N");
			Till.Click(Device, "Save");
			// The new terminal's CTEP port clashes with the existing terminal until it is set to
			// 9001.
			BackOffice.Ok("Deze CTEP-poort wordt al door een ander apparaat gebruikt.");
			Device.FindControl<TextBox>("PortDetails_CTEPTCPPort")!.Text = "9001";
			Till.Click(Device, "Save");
			Till.Until(() => Result.IsCompleted, "the saved device");
			var Saved = Result.Result;
			Assert.Equal(("EFTTerminal", "CTEP", "TCP", 9001, 2, "00009001"), (Saved.DeviceType, Saved.ConnectionType, Saved.CTEPConnectionType, Saved.CTEPTCPPort, Saved.PaymentMethodId, (string)Saved.AdditionalFields["TerminalID"]));

			// The terminal opened again: its own port is no conflict; cancel keeps it, delete marks it.
			Result = WindowHelper.CreateWindow<DeviceWindow>().AllDevices([Terminal, Saved]).EditDevice(Saved).ShowDialog<HardwareDeviceObject>(Main);
			Device = Till.Shown<DeviceWindow>();
			Assert.Equal("9001", Device.FindControl<TextBox>("PortDetails_CTEPTCPPort")!.Text);
			Assert.Equal("00009001", Device.FindControl<StackPanel>("DriverFields")!.Children.OfType<TextBox>().Single().Text);
			Till.Click(Device, "Cancel");
			Till.Until(() => Result.IsCompleted, "the cancelled window");
			// Cancel completes the dialog with null, while Delete returns the device marked
			// Deleted.
			Assert.Null(Result.Result);
			Result = WindowHelper.CreateWindow<DeviceWindow>().AllDevices([Terminal, Saved]).EditDevice(Saved).ShowDialog<HardwareDeviceObject>(Main);
			Till.Click(Till.Shown<DeviceWindow>(), "Delete");
			Till.Until(() => Result.IsCompleted, "the deleted device");
			Assert.True(Result.Result.Deleted);
		}
		finally
		{
			BackOffice.Done();
			Directory.Delete(Spool, true);
		}
	}

	/// <summary>
	/// Reads a Value property by reflection and throws when the item has none.
	/// </summary>
	static string ComboBoxHelperValue(object? Item) => Item!.GetType().GetProperty("Value")!.GetValue(Item)!.ToString()!;
}
