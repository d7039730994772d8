using System;
using System.IO;
using System.Threading;
using Avalonia;
using Avalonia.Logging;
using IO_Tools;

namespace Frontoffice
{
    class Program
    {
        // Initialization code. Don't use any Avalonia, third-party APIs or any
        // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
        // yet and stuff might break.
        [STAThread]
        public static void Main(string[] args)
        {
            // Console output goes to the log file from the first line of startup, and AutoFlush
            // keeps entries on disk if the process dies.
            Console.SetOut(new LogWriter(GetLogFile()) { AutoFlush = true });
            // Runs before the UI starts, so leftover IO processes are cleared before any device is
            // opened.
            Process.KillAllIOProcesses();
            BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }

        // Avalonia configuration, don't remove; also used by visual designer.
        public static AppBuilder BuildAvaloniaApp()
        {
            return AppBuilder.Configure<App>()
                .With(new X11PlatformOptions() { EnableMultiTouch = true})
                .UsePlatformDetect()
                .LogToTrace();
        }

        private static string GetLogFile()
        {
            // The log path is under the user's application data folder, in a folder named after
            // the app, then Logs, with one file per start, such as 2024-01-31_14-05-09.log; dashes
            // replace colons, which Windows file names cannot contain.
            string LogPath = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDomain.CurrentDomain.FriendlyName), "Logs"), DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".log");

            // CreateDirectory also makes the missing parent folders.
            if (!Directory.Exists(Path.GetDirectoryName(LogPath)))
            { Directory.CreateDirectory(Path.GetDirectoryName(LogPath)!); }

            return LogPath;
        }
    }
}
