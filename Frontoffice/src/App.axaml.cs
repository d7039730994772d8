/*
 * Loads the app's XAML; then, only under a classic desktop lifetime, it applies local styles and
 * opens a Splash window as the main window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using AvaloniaTools;
using Frontoffice.GUI;

namespace Frontoffice
{
    public partial class App : Application
    {
        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }
        public override void OnFrameworkInitializationCompleted()
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                WindowHelper.LoadLocalStyles();
                // The app keeps running while any window is still open, not just while the main
                // window is.
                desktop.ShutdownMode = ShutdownMode.OnLastWindowClose;
                desktop.MainWindow = WindowHelper.CreateWindow<Splash>();
            }
            base.OnFrameworkInitializationCompleted();
        }
    }
}
