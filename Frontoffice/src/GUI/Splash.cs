/*
 * Runs the startup sequence behind the splash screen, then opens the main window and closes
 * itself. Startup sets the locale, the local database, the credentials and driver checks. It then,
 * in order, registers the device if needed, forces a sync when the database is empty, and opens
 * the first-run settings when no configuration is stored. Currencies and the main configuration
 * load now and again after every database sync, and receipts sync before each sync starts.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using AvaloniaTools;
using CheckoutCore;
using CheckoutCore.Hardware.Implementations;
using Database.Drivers;
using IO_Drivers;
using Moment;
using Moment.Localization;
using Platform;
using Platform.GUI;
using Platform.GUI.Messages;

namespace Frontoffice.GUI;

public class Splash : WindowHelper
{
	public Splash()
	{
		AvaloniaXamlLoader.Load(this);
		FindElement<TextBlock>("AppVersion").Text = "v" + Assembly.GetExecutingAssembly().GetName().Version?.ToString();
		Startup();
	}

	public async void Startup()
	{
		// The one-second delay lets the splash window show before the startup steps run.
		await Task.Delay(1000);
		Moment.Moment.SetLocale(new nl_NL());
		new Sqlite("Frontoffice.db");
		PlatformAPI.AppCredentials("YOUR_APP_ID", "YOUR_APP_SECRET");
		Alert.NotifyCallAction = delegate
		{
			new Thread((ThreadStart)delegate
			{
				Thread.Sleep(250);
				BarcodeScanners.Beep(2);
			}).Start();
		};
		// The CashKeeper driver is offered only when its module is available; every other driver
		// passes.
		Driver.AvailabilityCheck = (string Driver) => Driver != "IO_Drivers.EFTTerminals.CashKeeper" || PlatformAPI.ModuleAvailable("CashKeeper");
		if (!PlatformAPI.DeviceConfigurated(true))
		{
			await WindowHelper.CreateWindow<RegisterWindow>().ShowDialog(this);
			Platform.Settings.UpdateDeviceDescription(PlatformAPI.DeviceDescription());
		}
		if (!DatabaseSync.DatabasePopulated())
		{
			await DatabaseSynchronisation.SyncDatabaseWithWindow(Force: true, this);
		}
		// A stored ConfigurationId of 0 means no configuration has been chosen yet.
		if (Parsers.ParseInt(Platform.Settings.FetchSettings().ConfigurationId).Equals(0))
		{
			await WindowHelper.CreateWindow<SettingsWindow>().Initial().ShowDialog(this);
		}
		try
		{
			// A failed package download is only logged, and startup continues.
			await Platform.Settings.DownloadXamlPackage();
		}
		catch (Exception ex)
		{
			Console.WriteLine(ex.Message);
		}
		LoadStuff();
		DatabaseSync.BeforeSyncStart += async delegate
		{
			await Receipts.SyncReceipts();
		};
		DatabaseSync.OnSyncFinished += LoadStuff;
		WindowHelper.CreateWindow<MainWindow>().Show();
		Close();
	}

	private void LoadStuff()
	{
		Currencies.LoadCurrencies();
		Currencies.SetDefaultCurrencyID((int)(PlatformAPI.Settings["locationInformation"]["currencyId"]));
		MainWindow.LoadConfiguration();
	}
}
