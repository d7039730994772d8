/*
 * Runs as a Windows service that hosts a WCF endpoint over HTTP on port 6127 and dispatches queued
 * transactions to payment terminals. On start it opens the host, then a separate thread reads
 * port.list, creates one PortListenerClass per valid port and launches a polling thread. Every
 * second that thread hands the first waiting transaction for a terminal to that terminal when it
 * is connected and ready. The static lists and the Running flag are shared by these threads. On
 * stop the service ends polling, closes the host and listeners, and rewrites port.list from the
 * terminals it still holds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Threading;
using WWService.Banksys;

namespace WWService
{
    public class WWService : ServiceBase
    {
        /// <summary>
        /// Static and internal, so the event log, the transaction queue, the terminal listeners and
        /// the Running flag are shared by the service instance and its background threads.
        /// </summary>
        internal static EventLog WinLog = new EventLog();
        internal static List<TransacClass> TransacList = new List<TransacClass>();
        internal static List<PortListenerClass> TerminalList = new List<PortListenerClass>();
        public ServiceHost serviceHost;
        internal static bool Running = false;
        internal static Thread ThreadProcess;
        private System.ServiceModel.Channels.Binding Binding = null;
        private IContainer components;

        public WWService()
        {
            ((ISupportInitialize)WinLog).BeginInit();
            InitializeComponent();
            // The source is registered under a log of the same name, so entries go to a dedicated
            // event log rather than the Application log.
            if (!EventLog.SourceExists("Obdalin WorldLine Service"))
            {
                EventLog.CreateEventSource("Obdalin WorldLine Service", "Obdalin WorldLine Service");
            }
            WinLog.Source = "Obdalin WorldLine Service";
            WinLog.Log = "";
            ((ISupportInitialize)WinLog).EndInit();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                WriteInfoLog("OnStart Service", 1);
                // Both addresses use the local machine name; the contract endpoint sits under
                // /WWService/ below the base address.
                var HttpBaseAddress = new Uri(string.Format("http://{0}:6127/", Environment.MachineName));
                var ServiceBaseAddress = new Uri(string.Format("http://{0}:6127/WWService/", Environment.MachineName));

                serviceHost = new ServiceHost(typeof(WWWCF), HttpBaseAddress);

                // Check with config file is present
                try
                {
                    // Any exception in this block, whether from a missing .config file or a
                    // binding named WWServiceBinding that cannot be loaded, falls through to the
                    // BasicHttpBinding set-up below.
                    if (File.Exists(Process.GetCurrentProcess().MainModule.FileName + ".config"))
                    {
                        
                        Binding = new WSHttpBinding("WWServiceBinding");
                        serviceHost.AddServiceEndpoint(typeof(IWWWCF), Binding, ServiceBaseAddress);
                    }
                    else
                    {
                        // no config file - throw and catch target for new configuration
                        throw new Exception("not found "+Process.GetCurrentProcess().MainModule.FileName + ".config");
                    }
                }
                catch (Exception x)
                {
                    WriteInfoLog("WWServiceBinding invalid : "+x.Message+"\n\n WWService try use BasicHttpBinding",1);
                    // Not config file present will use a default config config
                    Binding = new BasicHttpBinding();
                    ((BasicHttpBinding)Binding).MessageEncoding = WSMessageEncoding.Text;

                    ServiceMetadataBehavior ServMetaBehaviour = serviceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();
                    // A behavior the config file already gave is used as it is; only a new one is added.
                    if (ServMetaBehaviour == null)
                    {
                        ServMetaBehaviour = new ServiceMetadataBehavior();
                        serviceHost.Description.Behaviors.Add(ServMetaBehaviour);
                    }

                    ServMetaBehaviour.HttpGetEnabled = true;

                    serviceHost.AddServiceEndpoint("IMetadataExchange", MetadataExchangeBindings.CreateMexHttpBinding(),"mex");
                    serviceHost.AddServiceEndpoint(typeof(IWWWCF), Binding, ServiceBaseAddress);

                    
                }
                WriteInfoLog("Service : "+this.ServiceName+" "+System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString()+"\nService location : "+Program.InstallDir+"\nService App : "+Program.AppRootDir+"\nBinding Information : "+Binding.ToString(),1);
                // Handlers are attached before Open so that the Opened event is already logged.
                serviceHost.UnknownMessageReceived += new EventHandler<UnknownMessageReceivedEventArgs>(ServiceHost_UnknownMessageReceived);
                serviceHost.Faulted += new EventHandler(ServiceHost_Faulted);
                serviceHost.Opened += new EventHandler(ServiceHost_Opened);
                serviceHost.Closed += new EventHandler(ServiceHost_Closed);

                serviceHost.Open();
                // Set after Open succeeds and before the loader thread starts; Processing checks
                // this flag on entry, so a false value here would end it at once.
                Running = true;

                string ServicesUri = "";
                for (int i = 0; i < serviceHost.BaseAddresses.Count;i++)
                {
                    ServicesUri = (string.IsNullOrEmpty(ServicesUri) ? "" : "\n") + serviceHost.BaseAddresses[i].ToString();
                }

                WriteInfoLog("Service listen Adress : " + ServicesUri, 1);

                // Load the terminal port list and start the listeners
                Thread thTermInit = new Thread(new ThreadStart(TerminalInit));
                // Terminal loading runs on its own thread, so OnStart can return without waiting
                // for the listeners to be created.
                thTermInit.Start();
            }
            catch (Exception x)
            {
                Running = false;
                WriteErrorLog(x.Message + "\n\n" + x.StackTrace +"\n\n"+ x.Data, 666);
                // Runs the normal stop path. Because ThreadProcess is still null here, port.list
                // is left untouched.
                OnStop();
            }
        }


        private void TerminalInit()
        {
            WriteInfoLog("Load port Terminal", 2);
            // With no file, the array stays empty: no listeners are created, but the processing
            // thread is still started below.
            string[] Ports = new string[0];

            string listFile = Program.InstallDir + @"port.list";

            WriteInfoLog("Load port Terminal in file " + listFile, 2);

            if (File.Exists(listFile))
            {
                Ports = File.ReadAllLines(listFile);
            }
            else
            {
                WriteInfoLog("file " + listFile + " not found",2);
            }
            try
            {
                //Load Port list and start Terminal
                foreach (string PortItem in Ports)
                {
                    string desc, p;
                    // Each line is "port*description". "5000*Till 1" gives port 5000 and
                    // description "Till 1". In "5000*A*B" only "A" is kept. A plain "5000" gets an
                    // empty description.
                    if (PortItem.Contains("*"))
                    {
                        var Splits = PortItem.Split('*');
                        p = Splits[0];
                        desc = Splits[1];
                    }
                    else
                    {
                        p = PortItem;
                        desc = "";
                    }
                    int numport;
                    // Lines whose port part is not an integer, such as blank lines, are skipped
                    // without logging.
                    if (int.TryParse(p, out numport))
                    {
                        // The port number doubles as the event ID, which keeps entries for
                        // different terminals apart in the log.
                        WriteInfoLog("Add Listen " + numport + " : " + desc,numport);
                        TerminalList.Add(new PortListenerClass(numport,desc));

                    }
                }


            }
            catch (Exception x)
            {
                WriteErrorLog("Error to load port by file" + listFile + " : " + x.Message + "\n\n" + x.StackTrace, 60);

            }

            try
            {

                // Start Thread for process transaction 
                ThreadProcess = new Thread(new ThreadStart(Processing));
                // Started only after all listeners are added. OnStop uses a non-null ThreadProcess
                // to tell that the terminal list was loaded.
                ThreadProcess.Start();
            }
            catch (Exception x)
            {
                WriteErrorLog("Start processing thread error : " + x.Message,61);
            }
        }

        private static void Processing()
        {
            WriteInfoLog("Thread for attribute new transaction to terminal is launch", 3);
            // Each pass takes at most one transaction per terminal. A terminal with several queued
            // transactions receives them on successive passes.
            while (Running) 
            {
                // check for all Port Listening ( Terminal )
                try
                {
                    foreach(var Terminal in TerminalList)
                    {
                        // check for Terminal waiting interrogation point
                        if( Terminal.TerminalWaitingTransaction() & Terminal.TerminalConnected())
                        {
                            // get Transaction to send
                            var NewTransac = TransacList.Find(x => x.GetStatus() == TransacStatus.Waiting & x.Terminal == Terminal.GetTerminalIdentifier() );
                            if(NewTransac != null)
                            {
                                Terminal.SendTransactionToTerminal(NewTransac);
                            }
                        }
                    }
                    Thread.Sleep(1000);
                }
                catch (Exception x)
                {
                    WriteErrorLog("Processing Thread Error : " + x.Message + "\n\n" + x.StackTrace + "\n\n",66);
                    // After an error the loop waits ten seconds instead of one, then keeps polling
                    // while Running stays true.
                    Thread.Sleep(10000);
                }
            }
        }

        private void ServiceHost_Closed(object sender, EventArgs e)
        {
            WriteInfoLog("Host close",200);
        }

        private void ServiceHost_Opened(object sender, EventArgs e)
        {
            WriteInfoLog("Host open", 100);
        }

        private void ServiceHost_Faulted(object sender, EventArgs e)
        {
            WriteErrorLog(e.ToString(), 600);
        }

        private void ServiceHost_UnknownMessageReceived(object sender, UnknownMessageReceivedEventArgs e)
        {
            WriteErrorLog(e.Message.ToString(), 601);
        }

        protected override void OnStop()
        {
            WriteInfoLog("Stop processing trasanction thread", 4);
            // Stop Thread
            Running = false;
            // Three seconds gives the polling loop time to finish its one-second sleep and see
            // Running set to false. A thread still alive after that, for example one in its
            // ten-second error back-off, is aborted.
            Thread.Sleep(3000);
            if(ThreadProcess != null && ThreadProcess.ThreadState != System.Threading.ThreadState.Stopped)
            {
                WriteWarningLog("Service cannot stop processing trasanction thread, this thread is now aborded",4);
                ThreadProcess.Abort();
            }

            if (serviceHost != null)
            {
                serviceHost.Close();
            }

            // ServiceStop is called on every listener before the port list is saved.
            foreach (var term in TerminalList)
            {
                term.ServiceStop();
            }

            string listFile = Program.InstallDir + @"port.list";

            // Until the terminal loader has run (a start that failed before it), TerminalList does
            // not hold the saved terminals, so the port list is kept as it is.
            if (ThreadProcess == null)
            {
                WriteInfoLog("Service Closed\n Port list kept in " + listFile, 1);
                return;
            }

            // The file is rebuilt from TerminalList's current contents, not merged with the old
            // file.
            if (File.Exists(listFile))
            {
                File.Delete(listFile);
            }


            System.Text.StringBuilder SB = new System.Text.StringBuilder();
            foreach(var term in TerminalList)
            {
                // Writes the same "port*description" form that TerminalInit parses. A terminal
                // with no description is written as "5000*", which reads back with an empty
                // description.
                SB.AppendLine(term.Port + "*" + term.Description);
            }
            
            // write new listfile
            if (File.Exists(listFile))
            {
                File.Delete(listFile);
            }
            File.AppendAllText(listFile, SB.ToString());
            WriteInfoLog("Service Closed\n Port Save in " + listFile+"\n\n"+SB.ToString(),1);
        }
        /// <summary>
        /// Code is written as the event ID of the entry. The numbers passed in group entries by
        /// area, e.g. 1 to 4 for start and stop, 100 and 200 for host open and close, 600 and above
        /// for host errors.
        /// </summary>
        public static void WriteInfoLog(string Message,int Code)
        {
            WinLog.WriteEntry(Message, EventLogEntryType.Information, Code);
        }
        public static void WriteErrorLog(string Message, int Code)
        {
            WinLog.WriteEntry(Message, EventLogEntryType.Error, Code);
        }
        public static void WriteWarningLog(string Message, int Code)
        {
            WinLog.WriteEntry(Message, EventLogEntryType.Warning, Code);
        }
        /// <summary>
        /// Follows the standard dispose pattern: the component container is released only on an
        /// explicit dispose, then the base class cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Sets the name the service control manager uses to identify this service.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Obdalin Worldline Service";
        }
    }
}
