/*
 * Registers the Windows service when the assembly is run through the .NET installer tooling; the
 * service runs as LocalSystem with delayed automatic start. After install, the service is started
 * at once, and a WWView.exe found beside the installed assembly is launched. If building the
 * installers throws, the error text is written to the console and to Installerror.log in the
 * assembly's folder; for a ReflectionTypeLoadException, the text also includes each loader
 * exception.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Security.Cryptography;
using System.IO;
using System.Configuration;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

namespace WWService
{
    /// <summary>
    /// RunInstaller(true) lets the install tooling find this class in the assembly.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller process;
        private ServiceInstaller service;
        public ProjectInstaller()
        {
            try
            {
                process = new ServiceProcessInstaller();
                process.Account = ServiceAccount.LocalSystem;
                service = new ServiceInstaller();
                service.DisplayName = "Obdalin Worldline Service";
                service.ServiceName = "WWService";
                service.Description = "Obdalin Service to communicate with banksys terminal on TCP/IP Protocols";
                service.StartType = ServiceStartMode.Automatic;
                service.AfterInstall += Service_AfterInstall;
                service.DelayedAutoStart = true;
                Installers.Add(process);
                Installers.Add(service);
            }
            catch (Exception ex)
            {
                String cError = "";
                // Finds the folder by scanning back from the end of the assemblyPath parameter to
                // the last backslash, e.g. C:\App\svc.exe yields C:\App.
                String cPathAssembly= Context.Parameters["assemblyPath"];
                int nChar= cPathAssembly.Length-1;
                while(cPathAssembly[nChar] !='\\') nChar--;
                String cPath = cPathAssembly.Substring(0, nChar) ;
                cError = "-----------------" + ex.Message + "\n\n" + ex.StackTrace + "\n\n";
                if (ex is ReflectionTypeLoadException)
                {
                    foreach (Exception exSub in (ex as ReflectionTypeLoadException).LoaderExceptions)
                    {
                        cError = cError + "-----------------" + exSub.Message + "\n\n" + exSub.StackTrace + "\n\n";
                    }
                }
                Console.WriteLine(cError);
                File.WriteAllText(cPath+ "\\Installerror.log", cError);
            }
        }
        private void Service_AfterInstall(object sender, InstallEventArgs e)
        {
            try
            {
                // First throws when no service has that name. The catch below then writes the
                // message to the console, and WWView.exe is not launched.
                ServiceController sc = ServiceController.GetServices().First(x => x.ServiceName == "WWService");
                if (sc != null)
                {
                    sc.Start();

                }
                String cPathAssembly = Context.Parameters["assemblyPath"];
                int nChar = cPathAssembly.Length - 1;
                while (cPathAssembly[nChar] != '\\') nChar--;
                String cPath = cPathAssembly.Substring(0, nChar);
                // The viewer is started from the same folder, found with the same backslash scan
                // as in the constructor.
                if (File.Exists(cPath + "\\WWView.exe"))
                {
                    Process.Start(cPath + "\\WWView.exe");
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("AfterInstall : " + ex.Message);
            }
       }
    }

}
