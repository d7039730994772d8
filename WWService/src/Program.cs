/*
 * Creates the per-user local application data folder when it is missing, then hands control to the
 * service host to run WWService; InstallDir gives the running assembly's folder with a trailing
 * separator.
 */
using System;
using System.IO;
using System.ServiceProcess;

namespace WWService
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            if (!Directory.Exists(AppRootDir))
                Directory.CreateDirectory(AppRootDir);
            ServiceBase.Run(new WWService());
        }

        internal static string InstallDir
        {
            get { return Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).LocalPath) + Path.DirectorySeparatorChar; }
        }

        internal readonly static string AppRootDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + Path.DirectorySeparatorChar;
    }
}
