/*
 * Wraps a generated WCF client for the WWService contract, choosing a binding at construction and
 * reconnecting before each call. InitWWClient always ends in its fallback path. There it tries
 * BasicHttpBinding on an address extended with /WWService and probes it with ServiceVersion; on
 * failure it switches to an unsecured WSHttpBinding on the address as given. OpenClient reuses the
 * stored Binding and Endpoint to rebuild a faulted client. Each service method opens the channel,
 * forwards the call and often deserializes the returned string into a WWTransac type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Threading;
using WWTransac;

namespace WWClient
{
    public class WWComClass
    {
        // Private Object

        private WWService.WWWCFClient WWService;
        /// <summary>
        /// Kept together with Endpoint so that OpenClient can build a fresh client with identical
        /// settings after the current one faults or closes.
        /// </summary>
        private System.ServiceModel.Channels.Binding Binding;

        /// <summary>
        /// Holds the exception that sent InitWWClient into its fallback path; the configuration
        /// attempt always throws, so this is set by every constructor.
        /// </summary>
        public Exception LoadBindingException = null;

        public bool BindingFile = false;
        internal EndpointAddress Endpoint;
        internal string ServiceEndpoint;

        /// <summary>
        /// Static, so it is shared by every instance; the two-argument constructor switches logging
        /// on or off for all of them at once.
        /// </summary>
        public static bool DebugMode = false;

        /// <summary>
        /// Folder of the executing assembly with a trailing backslash appended, used as the
        /// location of the debug log file.
        /// </summary>
        internal static string AppDir
        {
            get
            {
                Uri u = new Uri(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(u.LocalPath) + @"\";
            }
        }

        /// <summary>
        /// Does nothing unless DebugMode is set. A failed append, for example while another process
        /// holds the file, is retried every 50 ms for at most 50 attempts (about 2.5 s). After that
        /// the message is dropped without raising an error.
        /// </summary>
        public static void Log(string msg)
        {
            if (DebugMode)
            {
                bool ErrorFree = false;
                int j = 0;

                while (!ErrorFree & j < 50)
                {
                    try
                    {
                        File.AppendAllText(AppDir + "WWClientDebug.txt", DateTime.Now.ToString() + "(" + Process.GetCurrentProcess().Id.ToString() + ")" + " : " + msg + "\n");
                        ErrorFree = true;
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(50);
                        j++;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the message and transport security settings of a WSHttpBinding to the debug log,
        /// one line per setting; used after the unsecured fallback binding is chosen.
        /// </summary>
        public static void LogWsHttpBindingConfig(WSHttpBinding pWs)
        {
            Log("binding SecurityMode : " + pWs.Security.Mode.ToString());

            Log("binding Message ClientCredentialType : " + pWs.Security.Message.ClientCredentialType);
            Log("binding Message EstablishSecurityContext : " + pWs.Security.Message.EstablishSecurityContext.ToString());
            Log("binding Message NegotiateServiceCredential : " + pWs.Security.Message.NegotiateServiceCredential.ToString());

            Log("binding Transport ClientCredentialType : " + pWs.Security.Transport.ClientCredentialType);
            Log("binding Transport ExtendedProtectionPolicy : " + pWs.Security.Transport.ExtendedProtectionPolicy);
            Log("binding Transport ProxyCredentialType : " + pWs.Security.Transport.ProxyCredentialType);
        }

        public WWComClass(string pEndpoint, bool pDebug)
        {
            DebugMode = pDebug;
            InitWWClient(pEndpoint);
        }

        public WWComClass(string pEndpoint)
        {
            InitWWClient(pEndpoint);

        }

        public void InitWWClient(string pEndpoint)
        {
            // Stored first and unchanged, because WWClientListClass compares this exact string to
            // decide whether an existing client can be shared.
            this.ServiceEndpoint = pEndpoint;
            // EXE CONFIG
            try
            {
                if (!File.Exists(Process.GetCurrentProcess().MainModule.FileName + ".config"))
                {
                    throw new Exception(Process.GetCurrentProcess().MainModule.FileName + ".config not found");
                }
                // .NET reads no binding sections from a config file, so WSHttpBinding_IWWWCF takes
                // the same fallback path.
                throw new PlatformNotSupportedException("WSHttpBinding_IWWWCF is not read from " + Process.GetCurrentProcess().MainModule.FileName + ".config on .NET");
            }

            // STD CONFIG
            catch (Exception ex)
            {
                Log("Error to use WSHttpBinding_IWWWCF : " + ex.Message);

                String EndpointWithService = pEndpoint;
                if (!EndpointWithService.Contains("/WWService"))
                {
                    if (EndpointWithService.Contains("?wsdl"))
                    {
                        EndpointWithService = EndpointWithService.Replace("?wsdl", "WWService/?wsdl");
                    }
                    else
                    {
                        EndpointWithService = EndpointWithService.TrimEnd('/') + "/WWService/";
                    }
                }

                Log("Try to use BasicHttpBinding on " + EndpointWithService);
                this.LoadBindingException = ex;
                this.Binding = new BasicHttpBinding();
                ((BasicHttpBinding)this.Binding).MessageEncoding = WSMessageEncoding.Text;
                this.Endpoint = new EndpointAddress(new Uri(EndpointWithService));
                this.WWService = new WWService.WWWCFClient(this.Binding, this.Endpoint);
                // ServiceVersion serves as the probe: it opens the channel and makes a real
                // request, so any binding, address or network failure lands in the catch below.
                try
                {
                    this.WWService.ServiceVersion();
                    Log("BasicHttpBinding is used");
                }
                catch (Exception ex2)
                {
                    Log("fail to use BasicHttpBinding : " + ex2.Message);

                    // Without security: message security is not available on .NET and would throw here.
                    this.Binding = new WSHttpBinding(SecurityMode.None);
                    ((WSHttpBinding)this.Binding).Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
                    // Uses pEndpoint as the caller gave it, not the extended address built for the
                    // BasicHttpBinding attempt.
                    this.Endpoint = new EndpointAddress(new Uri(pEndpoint));
                    this.WWService = new WWService.WWWCFClient(this.Binding, this.Endpoint);

                    Log("Standard rules of WSHttpBinding is used");
                    LogWsHttpBindingConfig((WSHttpBinding)this.Binding);
                }
            }

            // Construction never reports a connection failure to the caller; the probe result only
            // reaches the log, and OpenClient is what later reveals an unreachable service.
            Log("Endpoint : " + this.WWService.Endpoint.Address.Uri.ToString());
        }

        public string GetServiceStatus()
        {
            return CommunicationState.Opened.ToString();
        }

        /// <summary>
        /// Brings the channel to Opened and reports whether it got there. The ServiceVersion call
        /// opens a new channel implicitly and exposes a dead connection; its exception is only
        /// logged. A faulted client is aborted, which moves it to Closed. Any closed or closing
        /// client is then replaced by one built from the stored Binding and Endpoint and opened. A
        /// client still Opening gets one 2.5 s wait before the final check.
        /// </summary>
        public bool OpenClient()
        {
            try
            {
                this.WWService.ServiceVersion();
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }

            if (this.WWService.State == CommunicationState.Faulted)
            {
                this.WWService.Abort();
            }

            if (this.WWService.State == CommunicationState.Closed | this.WWService.State == CommunicationState.Closing | this.WWService.State == CommunicationState.Faulted)
            {
                this.WWService = new WWService.WWWCFClient(this.Binding, this.Endpoint);
            }

            if (this.WWService.State == CommunicationState.Created)
            {
                this.WWService.Open();
            }

            if (this.WWService.State == CommunicationState.Opening)
            {
                Thread.Sleep(2500);
            }

            return (this.WWService.State == CommunicationState.Opened);
        }

        public void RemoveTerminal ( int pPort)
            {
            // The second OpenClient runs only when the first returns false, so the exception is
            // raised only after two failed attempts. Because OpenClient itself calls
            // ServiceVersion, every forwarded call is preceded by at least one extra request.
            if (!OpenClient() && !OpenClient())
            {
                throw new Exception("WWService connection faulted");
            }
            this.WWService.RemoveTerminal(pPort);
            }
        
        public string AddTerminal ( int pPort, string pDescription)
        {
            if (!OpenClient() && !OpenClient())
            {
                throw new Exception("WWService connection faulted");
            }
            return this.WWService.AddTerminal(pPort,pDescription );

        }

        public StatusReponseClass NewTransac(double pAmount, string pTerminal, string pTicketText)
        {
            // connection

            if (!OpenClient() && !OpenClient())
            {
                throw new Exception("WWService connection faulted");
            }

           // The service answers with a serialized StatusReponseClass as text, which
           // LoadSerializedObject turns into the returned object together with the fresh instance
           // passed in.
           return  Serializing.LoadSerializedObject<StatusReponseClass>(new StatusReponseClass(),this.WWService.NewTransac(pAmount, pTerminal, pTicketText));
        }

        public StatusReponseClass GetTransacStatus(string pID)
        {
            //connection test
            if (!OpenClient() && !OpenClient())
            {
                throw new Exception("WWService connection faulted");
            }

            return Serializing.LoadSerializedObject<StatusReponseClass>(new StatusReponseClass(), this.WWService.GetTransacStatus(pID));
           
        }

        public TerminalInfoClass[] GetTerminalInfo( )
        {
            //connection test
            if (!OpenClient() && !OpenClient())
            {
                throw new Exception("WWService connection faulted");
            }


            // Each element is one serialized TerminalInfoClass, converted in order, so the result
            // has the same length and order; an empty array gives an empty result.
            String[] rTerminalsInfo = this.WWService.GetAllTerminalInfo();
            List<TerminalInfoClass> rListInfo = new List<TerminalInfoClass>();
            for (int i = 0; i < rTerminalsInfo.Length; i++)
            {
                rListInfo.Add(Serializing.LoadSerializedObject<TerminalInfoClass>(new TerminalInfoClass(), rTerminalsInfo[i]));
            }

            return rListInfo.ToArray();

        }

        public TransactionReponseClass GetTransactionReponse(string pID)
        {
            //connection test
            if (!OpenClient() && !OpenClient())
            {
                throw new Exception("WWService connection faulted");
            }
            return Serializing.LoadSerializedObject<TransactionReponseClass>(new TransactionReponseClass(), this.WWService.GetTransactionReponse(pID));

        }

        /// <summary>
        /// After the connection check this makes a second ServiceVersion request, since OpenClient
        /// has already sent one.
        /// </summary>
        public string ServiceVersion()
        {
            //connection test
            if (!OpenClient() && !OpenClient())
            {
                throw new Exception("WWService connection faulted");
            }

            return this.WWService.ServiceVersion();
        }

        public string GetTerminalList()
        {
            //connection test
            if (!OpenClient() && !OpenClient())
            {
                throw new Exception("WWService connection faulted");
            }

            return this.WWService.GetTerminalList();
        }

        public string[] GetPortStatus(int pPort)
        {
            //connection test
            if (!OpenClient() && !OpenClient())
            {
                throw new Exception("WWService connection faulted");
            }

            // Returns the service's string array unchanged, with no deserialization, as do the
            // other array-returning calls below.
            return this.WWService.GetPortStatus(pPort);
        }

        public string[] GetPortListened()
        {
            //connection test
            if (!OpenClient() && !OpenClient())
            {
                throw new Exception("WWService connection faulted");
            }

            return this.WWService.GetPortListened();
        }

        public string[] GetTransactionList()
        {
            //connection test
            if (!OpenClient() && !OpenClient())
            {
                throw new Exception("WWService connection faulted");
            }
            return this.WWService.GetTransactionList();
        }

        public string[] GetTransactionInfo(string pID)
        {
            //connection test
            if (!OpenClient() && !OpenClient())
            {
                throw new Exception("WWService connection faulted");
            }
            return this.WWService.GetTransactionInfo(pID);
        }

        public StatusReponseClass RemoveTransaction(string pID)
        {
            //connection test
            if (!OpenClient() && !OpenClient())
            {
                throw new Exception("WWService connection faulted");
            }

            return Serializing.LoadSerializedObject<StatusReponseClass>(new StatusReponseClass(), this.WWService.RemoveTransac(pID));
        }

        public TransactionReponseClass GetLastTransaction(string TerminalID)
        {
            if (!OpenClient() && !OpenClient())
            {
                throw new Exception("WWService connection faulted");
            }

            String ReceiveString = this.WWService.GetLastTransaction(TerminalID);
            // The service reports failures for this call as text beginning with "Error : "; such a
            // reply becomes an exception carrying the whole text instead of being deserialized.
            if (ReceiveString.StartsWith("Error : "))
            {
                throw new Exception(ReceiveString);
            }

            return Serializing.LoadSerializedObject<TransactionReponseClass>(new TransactionReponseClass(), ReceiveString);
        }

        public void CloseClient()
        {
            {
                // Any exception from Close is discarded, so calling this on a faulted or already
                // closed client does not throw.
                try
                {
                    this.WWService.Close();
                }
                catch (Exception)
                {

                }
            }
        }

      
    }
}
