/*
 * Lets the user edit and store the device's point-of-sale settings: its description,
 * configuration, sale zone, the start-on-boot, fullscreen, on-screen keyboard and dark-mode
 * choices, and the list of hardware devices. The constructor fills the combo box lists from the
 * database before it reads the stored settings, so the stored ids can be selected in the freshly
 * filled lists. All edits go into the CurrentSettings copy, and they are persisted only when Save
 * passes its checks. The database sync buttons rebuild the configuration list afterwards. When the
 * Horeca module is available, a host list is filled by a five-second broadcast discovery, and
 * hosts can be registered or opened for details.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Input;
using Avalonia.Input.TextInput;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.Threading;
using AvaloniaTools;
using CheckoutCore;
using CheckoutCore.Hardware;
using Database.Drivers;
using HorecaClient;
using HorecaClient.GUI;
using IO_Tools;
using Moment;
using Moment.Localization;
using NP.Utilities;
using Platform;
using Platform.GUI;
using Platform.GUI.Messages;
using UDPEvents;

namespace Frontoffice.GUI;

public class SettingsWindow : WindowHelper
{
	/// <summary>
	/// Row in the Horeca host grid. Type is "SEARCHING", "HOST" or "NONE", and only "HOST" rows
	/// carry HostDetails.
	/// </summary>
	private struct HorecaHostRecord
	{
		public string Type { get; set; }

		public HorecaHostDetails HostDetails { get; set; }
	}

	private SettingsObject CurrentSettings;

	public TextBlock LastDatabaseSync;

	public TextBox DeviceDescription;

	public ComboBox Configuration;

	public ComboBox SaleZone;

	public ComboBox StartOnBoot;

	public ComboBox Fullscreen;

	public ComboBox OnScreenKeyboard;

	public ComboBox DarkMode;

	public DataGrid Hardware;

	public bool IsInitial;

	private DataGrid HorecaHosts;

	private Button HorecaHostsDiscover;

	/// <summary>
	/// Remembers the grid selection so it can be restored each time discovery replaces the grid's
	/// ItemsSource; -1 means nothing is selected.
	/// </summary>
	private int SelectedHostIndex = -1;

	public SettingsWindow()
	{
		AvaloniaXamlLoader.Load(this);
		LastDatabaseSync = FindElement<TextBlock>("LastSyncText");
		Hardware = FindElement<DataGrid>("Hardware");
		DeviceDescription = FindElement<TextBox>("DeviceDescription");
		Configuration = FindElement<ComboBox>("Configuration");
		SaleZone = FindElement<ComboBox>("SaleZone");
		StartOnBoot = FindElement<ComboBox>("StartOnBoot");
		Fullscreen = FindElement<ComboBox>("Fullscreen");
		OnScreenKeyboard = FindElement<ComboBox>("OnScreenKeyboard");
		DarkMode = FindElement<ComboBox>("DarkMode");
		// The lists are filled before the stored settings are read so the selection calls below
		// can find their ids; each load first selects index 0.
		LoadConfigurations();
		LoadSaleZones();
		UpdateLastDatabaseSyncTimestamp();
		CurrentSettings = Platform.Settings.FetchSettings();
		DeviceDescription.Text = CurrentSettings.DeviceDescription;
		ComboBoxHelper.SelectByItem(Configuration, CurrentSettings.ConfigurationId);
		ComboBoxHelper.SelectByItem(SaleZone, CurrentSettings.SaleZoneId);
		// Any stored value other than "Y", including null, selects the "N" item.
		ComboBoxHelper.SelectByTag(StartOnBoot, (CurrentSettings.StartOnBoot == "Y") ? "Y" : "N");
		ComboBoxHelper.SelectByTag(Fullscreen, (CurrentSettings.Fullscreen == "Y") ? "Y" : "N");
		ComboBoxHelper.SelectByTag(OnScreenKeyboard, (CurrentSettings.OnScreenKeyBoard == "Y") ? "Y" : "N");
		// Dark mode keeps "AUTO" and "ON" as stored; any other value, including null, falls back
		// to "OFF".
		ComboBoxHelper.SelectByTag(DarkMode, (CurrentSettings.DarkMode == "AUTO" || CurrentSettings.DarkMode == "ON") ? CurrentSettings.DarkMode : "OFF");
		CreateHardwareList();
		// The Horeca section stays hidden unless the device is configured and the Horeca module is
		// available.
		if (PlatformAPI.DeviceConfigurated(true) && PlatformAPI.ModuleAvailable("Horeca"))
		{
			InitializeHoreca();
		}
	}

	/// <summary>
	/// Fluent setup used by the splash screen for first-run configuration: it sets a larger size
	/// and marks the window as initial, which makes Cancel end the whole process.
	/// </summary>
	public SettingsWindow Initial()
	{
		Width = 980.0;
		Height = 700.0;
		IsInitial = true;
		return this;
	}

	private void UpdateLastDatabaseSyncTimestamp()
	{
		// Fills the "{0}" placeholder of the localized label with the last sync time, parsed as
		// "YYYY-MM-DD HH:mm:ss" and shown as "LL HH:mm:ss".
		LastDatabaseSync.Text = this.FindResource("Settings_Database_LastSync").ToString().Replace("{0}", new Moment.Moment(DatabaseSync.GetLastSyncTimestamp(), "YYYY-MM-DD HH:mm:ss").ToString("LL HH:mm:ss"));
	}

	public async void SyncDatabase(object Sender, RoutedEventArgs EventArgs)
	{
		await DatabaseSynchronisation.SyncDatabaseWithWindow(Force: false, this);
		UpdateLastDatabaseSyncTimestamp();
		// A sync may change the available configurations, so the list is rebuilt, which resets it
		// to index 0, and the pending ConfigurationId is selected again.
		LoadConfigurations();
		ComboBoxHelper.SelectByItem(Configuration, CurrentSettings.ConfigurationId);
	}

	public async void ForceSyncDatabase(object Sender, RoutedEventArgs EventArgs)
	{
		if (await WindowHelper.CreateWindow<Confirm>().WithMessage(this.FindResource("Settings_Database_ForceSync_Confirm").ToString()).ShowDialog<bool>(this))
		{
			await DatabaseSynchronisation.SyncDatabaseWithWindow(Force: true, this);
			UpdateLastDatabaseSyncTimestamp();
			LoadConfigurations();
			ComboBoxHelper.SelectByItem(Configuration, CurrentSettings.ConfigurationId);
			// After a forced sync, if the platform reports an order reset, receipts are reset and
			// the main window reloads its active receipts when it is this window's parent.
			if (PlatformAPI.CheckOrderReset())
			{
				Receipts.Reset();
				if (base.GetParentWindow() is MainWindow mainWindow)
				{
					mainWindow.LoadActiveReceipts();
				}
			}
		}
	}

	private void LoadConfigurations()
	{
		try
		{
			Configuration.ItemsSource = ComboBoxHelper.GenerateListFromResultset(CheckoutCore.POSConfigurations.FetchAvailableConfigurations(), "config_configId", "config_description", this.FindResource("Select").ToString());
			Configuration.SelectedIndex = 0;
		}
		catch (Exception e)
		{
			// A failed load is shown in an alert instead of throwing out of the constructor, and
			// the previous ItemsSource stays in place.
			WindowHelper.CreateWindow<Alert>().WithException(e).ShowDialog(this);
		}
	}

	private void LoadSaleZones()
	{
		try
		{
			SaleZone.ItemsSource = ComboBoxHelper.GenerateListFromResultset(CheckoutCore.SaleZones.FetchSaleZones(), "zone_zoneId", "zone_description", this.FindResource("Select").ToString());
			SaleZone.SelectedIndex = 0;
		}
		catch (Exception e)
		{
			WindowHelper.CreateWindow<Alert>().WithException(e).ShowDialog(this);
		}
	}

	private void CreateHardwareList()
	{
		// Works on a copy so the trailing "NEW" row, used to add a device, never enters
		// CurrentSettings.Hardware.
		List<HardwareDeviceObject> Devices = new List<HardwareDeviceObject>(CurrentSettings.Hardware);
		Devices.Add(new HardwareDeviceObject
		{
			DeviceId = "NEW",
			DeviceType = this.FindResource("Tree_Add_New").ToString()
		});
		Hardware.ItemsSource = Devices;
	}

	public async void Save(object Sender, RoutedEventArgs EventArgs)
	{
		CurrentSettings.DeviceDescription = DeviceDescription.Text;
		// The selected pair's Value is parsed into the id; an empty list gives 0, which the checks
		// below reject.
		CurrentSettings.ConfigurationId = ((Configuration.ItemCount > 0) ? Parsers.ParseInt(((ComboBoxItemPair)Configuration.SelectedItem).Value) : 0);
		CurrentSettings.SaleZoneId = ((SaleZone.ItemCount > 0) ? Parsers.ParseInt(((ComboBoxItemPair)SaleZone.SelectedItem).Value) : 0);
		CurrentSettings.StartOnBoot = ((ComboBoxItem)StartOnBoot.SelectedItem).Tag.ToString();
		CurrentSettings.Fullscreen = ((ComboBoxItem)Fullscreen.SelectedItem).Tag.ToString();
		CurrentSettings.OnScreenKeyBoard = ((ComboBoxItem)OnScreenKeyboard.SelectedItem).Tag.ToString();
		CurrentSettings.DarkMode = ((ComboBoxItem)DarkMode.SelectedItem).Tag.ToString();
		try
		{
			// The checks throw resource keys that the catch block resolves into the text shown in
			// the alert; any other failure shows its own message.
			if (CurrentSettings.DeviceDescription.Equals(""))
			{
				throw new Exception("Settings_POS_Exception_CheckoutName");
			}
			if (CurrentSettings.ConfigurationId == 0)
			{
				throw new Exception("Settings_POS_Exception_Configuration");
			}
			if (CurrentSettings.SaleZoneId == 0)
			{
				throw new Exception("Settings_POS_Exception_SaleZone");
			}
			// The description goes to the platform only when it differs from the stored one, and
			// before the local save, so a failed remote update leaves the local settings unsaved
			// and the window open.
			if (!Platform.Settings.FetchSettings().DeviceDescription.Equals(DeviceDescription.Text))
			{
				await PlatformAPI.UpdateDeviceDescription(DeviceDescription.Text);
			}
			Platform.Settings.SaveSettings(CurrentSettings);
			Close(true);
		}
		catch (Exception ex)
		{
			// The lookup result is used only when it is a string, so a message that is not a
			// resource key is shown as it stands.
			WindowHelper.CreateWindow<Alert>().WithMessage(this.FindResource(ex.Message) as string ?? ex.Message).ShowDialog(this);
		}
	}

	public void Cancel(object Sender, RoutedEventArgs EventArgs)
	{
		// In first-run mode, cancelling ends the process instead of returning a result to the
		// splash screen.
		if (IsInitial)
		{
			Environment.Exit(0);
		}
		Close(false);
	}

	public async void HandleEditHardware(object Sender, RoutedEventArgs Args)
	{
		HardwareDeviceObject SelectedDevice = (HardwareDeviceObject)Hardware.SelectedItem;
		HardwareDeviceObject EditedDevice;
		// The "NEW" row opens an empty device dialog, and any other row opens it prefilled; both
		// dialogs receive the full device list.
		if (!SelectedDevice.DeviceId.Equals("NEW"))
		{
			EditedDevice = await WindowHelper.CreateWindow<DeviceWindow>().AllDevices(CurrentSettings.Hardware).EditDevice(SelectedDevice).ShowDialog<HardwareDeviceObject>(this);
		}
		else
		{
			EditedDevice = await WindowHelper.CreateWindow<DeviceWindow>().AllDevices(CurrentSettings.Hardware).ShowDialog<HardwareDeviceObject>(this);
		}
		if (EditedDevice == null)
		{
			return;
		}
		// The returned device replaces the entry with the same DeviceId, or removes it when
		// flagged Deleted; an id that matches no entry is appended as a new device.
		for (int index = 0; index < CurrentSettings.Hardware.Count; index++)
		{
			if (CurrentSettings.Hardware[index].DeviceId.Equals(EditedDevice.DeviceId))
			{
				if (EditedDevice.Deleted)
				{
					CurrentSettings.Hardware.RemoveAt(index);
				}
				else
				{
					CurrentSettings.Hardware[index] = EditedDevice;
				}
				// The grid shows a separate copy, so it must be rebuilt after every change to
				// CurrentSettings.Hardware.
				CreateHardwareList();
				return;
			}
		}
		CurrentSettings.Hardware.Add(EditedDevice);
		CreateHardwareList();
	}

	public async void ExitApplication(object Sender, RoutedEventArgs Args)
	{
		// While a sync runs, the wait dialog decides: a true result cancels the exit.
		if (DatabaseSync.IsSyncing && await WindowHelper.CreateWindow<AwaitDatabaseWindow>().ShowDialog<bool>(this))
		{
			return;
		}
		// Clears the account id and stops the IO processes before terminating.
		CurrentState.SetAccountId(0);
		Process.KillAllIOProcesses();
		Environment.Exit(0);
	}

	private void HandleWindowOpened(object Sender, EventArgs Args)
	{
		// The on-screen keyboard is set up only when the window was not opened from the splash
		// screen.
		if (!(base.GetParentWindow() is Splash))
		{
			HandleOnScreenKeyboardInitialization(Sender, Args);
		}
	}

	private void InitializeHoreca()
	{
		FindElement<Border>("HorecaSettings").IsVisible = true;
		HorecaHosts = FindElement<DataGrid>("HorecaHosts");
		HorecaHostsDiscover = FindElement<Button>("HorecaHostsDiscover");
		DiscoverHorecaHosts();
	}

	private async void DiscoverHorecaHosts(object Sender = null, RoutedEventArgs Args = null)
	{
		// The "SEARCHING" row stays last during discovery because found hosts are inserted at
		// index 0, so it can be removed by index afterwards.
		List<HorecaHostRecord> FoundHosts = new List<HorecaHostRecord>
		{
			new HorecaHostRecord
			{
				Type = "SEARCHING"
			}
		};
		// List<T> raises no change notifications, so the grid gets a fresh array on every update.
		HorecaHosts.ItemsSource = FoundHosts.ToArray();
		HorecaHostsDiscover.IsEnabled = false;
		HorecaHostDiscovery handler = delegate(object O, HostDiscoveryArgs Args)
		{
			// Grid updates from discovery events are marshalled to the UI thread through the
			// dispatcher.
			Dispatcher.UIThread.InvokeAsync(delegate
			{
				FoundHosts.Insert(0, new HorecaHostRecord
				{
					Type = "HOST",
					HostDetails = HorecaHostDetails.FromEventArgs(Args)
				});
				HorecaHosts.ItemsSource = FoundHosts.ToArray();
				HorecaHosts.SelectedIndex = SelectedHostIndex;
			}, DispatcherPriority.Normal);
		};
		HorecaEvents events = HorecaHostConnection.GetHostBroadcastConnection();
		events.OnHostDiscovery += handler;
		events.FireEvent("HostDiscoveryRequest", EventArgs.Empty);
		// Replies are collected for five seconds; the handler is then detached, so later replies
		// are ignored.
		await Task.Delay(5000);
		events.OnHostDiscovery -= handler;
		// Removes the "SEARCHING" row, which is always last; if no host replied, a "NONE" row
		// takes its place.
		FoundHosts.RemoveAt(FoundHosts.Count - 1);
		if (FoundHosts.Count == 0)
		{
			FoundHosts.Add(new HorecaHostRecord
			{
				Type = "NONE"
			});
		}
		HorecaHosts.ItemsSource = FoundHosts.ToArray();
		HorecaHosts.SelectedIndex = SelectedHostIndex;
		HorecaHostsDiscover.IsEnabled = true;
	}

	private void HandleSelectedHostRecord(object Sender, SelectionChangedEventArgs Args)
	{
		SelectedHostIndex = HorecaHosts.SelectedIndex;
		// Rows other than "HOST" can't stay selected, so the selection is cleared.
		if (HorecaHosts.SelectedIndex != -1 && ((HorecaHostRecord)HorecaHosts.SelectedItem).Type != "HOST")
		{
			HorecaHosts.SelectedIndex = -1;
		}
	}

	public async void HandleHorecaHostWindow(object Sender, RoutedEventArgs Args)
	{
		// With nothing selected, the default record has a null Type, so the method returns.
		HorecaHostRecord SelectedHost = (HorecaHostRecord?)HorecaHosts.SelectedItem ?? default;
		if (!(SelectedHost.Type == "HOST"))
		{
			return;
		}
		if (!SelectedHost.HostDetails.Registered)
		{
			// A null result from the registration dialog stops here; otherwise the list is
			// refreshed and the host's database is synced before the details window opens.
			if (await WindowHelper.CreateWindow<RegisterHorecaHostWindow>().ForHost(SelectedHost.HostDetails).ShowDialog<string>(this) == null)
			{
				return;
			}
			DiscoverHorecaHosts();
			await WindowHelper.CreateWindow<HorecaClient.GUI.DatabaseSyncWindow>().Sync(SelectedHost.HostDetails, true).ShowDialog(this);
		}
		// A true result from the details window triggers a new discovery so the list shows the
		// changes.
		if (await WindowHelper.CreateWindow<HorecaHostDetailsWindow>().ForHost(SelectedHost.HostDetails).ShowDialog<bool>(this))
		{
			DiscoverHorecaHosts();
		}
	}
}
