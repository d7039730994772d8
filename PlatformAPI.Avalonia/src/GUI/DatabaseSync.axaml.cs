/*
 * Shows database synchronisation progress in a window. The constructor subscribes to a static
 * sync-state event, and each event updates the status text and progress bar on the UI thread. Sync
 * runs the synchronisation off the UI thread, then closes the window on success or after an error
 * alert. UnbindStateChangeCallback removes the subscription, and its signature fits the window's
 * Closing event.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Markup.Xaml;
using Platform.GUI.Messages;
using AvaloniaTools;
using System;
using System.Threading;
using System.ComponentModel;


namespace Platform.GUI
{
    public class DatabaseSyncWindow : WindowHelper
    {
        #region Private Members
        private TextBlock CurrentAction;
        private ProgressBar SyncProgress;
        #endregion

        public DatabaseSyncWindow()
        {
            AvaloniaXamlLoader.Load(this);
            CurrentAction = FindElement<TextBlock>("CurrentAction");
            SyncProgress = FindElement<ProgressBar>("SyncProgress");
            // The static event keeps this window referenced until UnbindStateChangeCallback runs.
            DatabaseSynchronisation.SyncStateChanged += DatabaseSyncStatusCallback;
        }

        public void UnbindStateChangeCallback(object Sender, WindowClosingEventArgs Args)
        {
            DatabaseSynchronisation.SyncStateChanged -= DatabaseSyncStatusCallback;
        }

        public void DatabaseSyncStatusCallback(DatabaseSyncProgress Progress, string Table, int Percentage)
        {
            // The event may be raised from the sync thread, so controls are touched only through
            // the dispatcher.
            Dispatcher.UIThread.InvokeAsync(() =>
            {
                switch (Progress)
                {
                    case DatabaseSyncProgress.Download: CurrentAction.Text = this.FindResource("DatabaseSync_Downloading").ToString(); break;
                    case DatabaseSyncProgress.CreateTable: CurrentAction.Text = this.FindResource("DatabaseSync_CreateTable").ToString().Replace("{0}", Table); break;
                    case DatabaseSyncProgress.InsertData: CurrentAction.Text = this.FindResource("DatabaseSync_InsertData").ToString().Replace("{0}", Table); break;
                    // Other states keep the previous text, but the percentage is still applied.
                    default: break;
                }
                SyncProgress.Value = Percentage;
            });
        }

        public DatabaseSyncWindow Sync(bool Force)
        {
            // The work runs on a new thread until its first await, so the UI stays responsive.
            new Thread(async () =>
            {
                try { await DatabaseSynchronisation.SyncDatabase(Force); Dispatcher.UIThread.InvokeAsync(() => this.Close()); }
                catch (Exception Exception) { Dispatcher.UIThread.InvokeAsync(async () => { await CreateWindow<Alert>().WithMessage((string)this.FindResource("DatabaseSync_Exception")).WithException(Exception).ShowDialog(this); this.Close(); }); }
            }).Start();
            // Returning this lets callers chain, for example by showing the window right after
            // starting the sync.
            return this;
        }
    }
}
