using AvaloniaTools;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

namespace Frontoffice.GUI;

/// <summary>
/// Waits for the database sync; closes with false when it finishes, true when the user cancels.
/// </summary>
public class AwaitDatabaseWindow : WindowHelper
{
    public AwaitDatabaseWindow()
    {
        // Hook events
        Platform.DatabaseSync.OnSyncFinished += ExitApplication;
        AvaloniaXamlLoader.Load(this);
    }

    private void ExitApplication()
    {
        // The sync ends on its own thread; the window closes on the UI thread.
        Platform.DatabaseSync.OnSyncFinished -= ExitApplication;
        Dispatcher.UIThread.Post(() => Close(false));
    }

    private void CancelRequest(object Sender, RoutedEventArgs Args)
    {
        Platform.DatabaseSync.OnSyncFinished -= ExitApplication;
        Close(true);
    }
}
