/*
 * Shows the progress of a host database sync. The constructor loads the layout and subscribes to
 * the broadcast connection's sync events, and Sync sends the request in the background and returns
 * the window so calls can be chained. Each sync event is handed to the UI thread to update the
 * status text and bar, and the window closes itself when the request ends.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using AvaloniaTools;
using Newtonsoft.Json.Linq;
using Platform.GUI.Messages;
using System;
using System.Threading;

namespace HorecaClient.GUI
{
	public class DatabaseSyncWindow : WindowHelper
	{
		#region Data Members

		TextBlock CurrentAction;
		ProgressBar SyncProgress;

		#endregion

		#region Initialization

		public DatabaseSyncWindow()
		{
			// Initialize the XAML components.
			AvaloniaXamlLoader.Load(this);

			// Extract the current action element.
			CurrentAction = FindElement<TextBlock>("CurrentAction");

			// Extract the sync progress element.
			SyncProgress = FindElement<ProgressBar>("SyncProgress");

			// Events can arrive from here on, even before Sync runs; the subscription stays until
			// UnbindStateChangeCallback removes it.
			HorecaHostConnection.GetHostBroadcastConnection().OnHostDatabaseSync += DatabaseSyncStatusCallback;
		}

		public void UnbindStateChangeCallback(object Sender, WindowClosingEventArgs Args)
		{
			HorecaHostConnection.GetHostBroadcastConnection().OnHostDatabaseSync -= DatabaseSyncStatusCallback;
		}

		public DatabaseSyncWindow Sync(HorecaHostDetails HostDetails, bool Force)
		{
			new Thread(async () =>
			{
				try
				{
					await HorecaHostConnection.HostRequest
					(
						HostDetails,
						"HorecaHost/Application/SyncDatabase",
						HostRequestMethod.POST,
						new JObject(new JProperty("Force", Force), new JProperty("WithUDPEvents", true))
					);

					// Safeguard against the event firing afterwards.
					_ = Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => Close());
				}
				catch (Exception E)
				{
					// A failed request is reported on the UI thread, and the window closes only
					// after the alert is dismissed.
					_ = Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
					{
						await CreateWindow<Alert>()
						.WithMessage((string)this.FindResource("DatabaseSync_Exception"))
						.WithException(E)
						.ShowDialog(this);

						Close();
					});
				}
			}).Start();

			return this;
		}

		public void DatabaseSyncStatusCallback(object Sender, HorecaHostDatabaseSyncEventArgs Args)
		{
			_ = Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
			{
				switch (Args.Progress)
				{
					case Platform.DatabaseSyncProgress.Download:
						CurrentAction.Text = this.FindResource("DatabaseSync_Downloading").ToString();
						break;

					case Platform.DatabaseSyncProgress.CreateTable:
						// The table name fills the {0} placeholder of the localized text.
						CurrentAction.Text = this.FindResource("DatabaseSync_CreateTable").ToString().Replace("{0}", Args.Table);
						break;

					case Platform.DatabaseSyncProgress.InsertData:
						CurrentAction.Text = this.FindResource("DatabaseSync_InsertData").ToString().Replace("{0}", Args.Table);
						break;
				}

				// Runs for every event, so a stage not matched above still moves the bar but keeps
				// the previous text.
				SyncProgress.Value = Args.Percentage;
			});
		}
		#endregion
	}
}
