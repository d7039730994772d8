// Stands in for the native half of the CTEP .NET library (Module1 entry points, the ect engine):
// each Service owns an Engine that listens on 127.0.0.1:<port> and lets the stand-in terminal
// (FakeTerminal.cs) connect in. Messages on that link are one line each: VERB key=value&...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace ect
{
    /// <summary>The 8-byte native handle Service holds; here it names a managed Engine.</summary>
    internal struct UnmanagedService
    {
        public long Handle;
    }
}

namespace CTEPDotNetLib
{
    internal static unsafe class Module1
    {
        static readonly Dictionary<long, Engine> Engines = new Dictionary<long, Engine>();
        static long NextHandle;

        internal static ect.UnmanagedService* Create(Engine engine)
        {
            var service = (ect.UnmanagedService*)Marshal.AllocHGlobal(sizeof(ect.UnmanagedService));
            lock (Engines)
            {
                service->Handle = ++NextHandle;
                Engines[service->Handle] = engine;
            }
            return service;
        }

        internal static Engine Get(ect.UnmanagedService* service)
        {
            lock (Engines)
                return Engines[service->Handle];
        }

        /// <summary>Releases the engine behind the handle.</summary>
        internal static void fae(ect.UnmanagedService* service)
        {
            Engine engine;
            lock (Engines)
            {
                if (!Engines.TryGetValue(service->Handle, out engine)) return;
                Engines.Remove(service->Handle);
            }
            engine.Stop();
        }

        internal static void delete(void* memory, uint size) => Marshal.FreeHGlobal((IntPtr)memory);
        internal static void fam(ect.UnmanagedService* service) => Get(service).Stop();
        internal static void fau(ect.UnmanagedService* service, int timeout) => Get(service).CardRecognitionTimeout = timeout;
        internal static int fav(ect.UnmanagedService* service) => Get(service).CardRecognitionTimeout;
        internal static void faw(ect.UnmanagedService* service, int timeout) => Get(service).CardInfoTrailingRequestTimeout = timeout;
        internal static int fax(ect.UnmanagedService* service) => Get(service).CardInfoTrailingRequestTimeout;
        internal static void fay(ect.UnmanagedService* service, int timeout) => Get(service).DeliveryTimeout = timeout;
        internal static int faz(ect.UnmanagedService* service) => Get(service).DeliveryTimeout;
        internal static void fba(ect.UnmanagedService* service, int timeout) => Get(service).DisplayResultTimeout = timeout;
        internal static int fbb(ect.UnmanagedService* service) => Get(service).DisplayResultTimeout;
        internal static void fbg(ect.UnmanagedService* service, int timeout) => Get(service).ConnectionAdviceTimeout = timeout;
        internal static int fbh(ect.UnmanagedService* service) => Get(service).ConnectionAdviceTimeout;
        internal static void far(ect.UnmanagedService* service) => Get(service).CertificationFile = null;
        internal static void fat(ect.UnmanagedService* service) => Get(service).TraceFile = null;
        internal static void fbe(ect.UnmanagedService* service, int interval) => Get(service).SerialHeartBeatInterval = interval;
        internal static int fbf(ect.UnmanagedService* service) => Get(service).SerialHeartBeatInterval;
    }

    /// <summary>One line of the link: a verb and its fields, values URL-escaped.</summary>
    internal static class Wire
    {
        internal static string Format(string verb, IDictionary<string, string> fields) =>
            verb + " " + string.Join("&", fields.Select(f => f.Key + "=" + Uri.EscapeDataString(f.Value ?? "")));

        internal static string Parse(string line, out Dictionary<string, string> fields)
        {
            fields = new Dictionary<string, string>();
            var space = line.IndexOf(' ');
            if (space < 0) return line;
            foreach (var pair in line.Substring(space + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var equal = pair.IndexOf('=');
                fields[pair.Substring(0, equal)] = Uri.UnescapeDataString(pair.Substring(equal + 1));
            }
            return line.Substring(0, space);
        }
    }

    internal sealed class Engine
    {
        readonly int Port;
        readonly IServiceListener Listener;
        readonly IServiceNotificationsListener Notifications;
        readonly List<Terminal> Connected = new List<Terminal>();
        TcpListener Socket;
        FakeTerminal Device;

        internal int CardRecognitionTimeout = 30, CardInfoTrailingRequestTimeout = 10, DeliveryTimeout = 30,
            DisplayResultTimeout = 3, ConnectionAdviceTimeout = 30, SerialHeartBeatInterval = 0;
        internal string TraceFile, CertificationFile, CurrencyCode = "";

        internal Engine(int port, IServiceListener listener, IServiceNotificationsListener notifications)
        {
            Port = port;
            Listener = listener;
            Notifications = notifications;
        }

        internal List<Terminal> Terminals
        {
            get { lock (Connected) return Connected.ToList(); }
        }

        /// <summary>Listens (once) and lets the stand-in terminal connect in; a second call while listening does nothing.</summary>
        internal void Start()
        {
            lock (Connected)
            {
                if (Socket != null) return;
                Socket = new TcpListener(IPAddress.Loopback, Port);
                try
                {
                    Socket.Start();
                }
                catch (SocketException)
                {
                    Socket = null;
                    Listener?.OnServiceError();
                    return;
                }
                // Unlike the library, which waits for a real terminal to dial in, this stub starts
                // its own FakeTerminal on the port it has just opened. That terminal reaches
                // Accept like any other client.
                new Thread(Accept) { IsBackground = true, Name = "CTEP accept " + Port }.Start(Socket);
                Device = new FakeTerminal(Port);
                Device.Start();
            }
            Listener?.OnServiceStart();
        }

        internal void Stop()
        {
            List<Terminal> terminals;
            lock (Connected)
            {
                if (Socket == null) return;
                Socket.Stop();
                Socket = null;
                Device.Stop();
                Device = null;
                terminals = Connected.ToList();
            }
            foreach (var terminal in terminals)
                terminal.Close();
            Listener?.OnServiceStop();
        }

        void Accept(object state)
        {
            var socket = (TcpListener)state;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = socket.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true, Name = "CTEP link " + Port }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            Terminal terminal = null;
            try
            {
                using (client)
                {
                    var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        Trace("< " + line);
                        var verb = Wire.Parse(line, out var fields);
                        if (verb == "HELLO" && terminal == null)
                        {
                            terminal = new Terminal(this, client, fields);
                            lock (Connected) Connected.Add(terminal);
                            Listener?.OnTerminalConnect(terminal);
                        }
                        else if (verb == "EVENT" && terminal != null && terminal.NotificationsEnabled)
                            Notifications?.OnTerminalEvent(new TerminalEvent((TerminalEvents)int.Parse(fields["event"])));
                        else if (verb == "RESULT" && terminal != null)
                            terminal.Complete(fields);
                    }
                }
            }
            catch (Exception)
            {
                // the link broke: same as the terminal going away
            }
            if (terminal == null) return;
            lock (Connected) Connected.Remove(terminal);
            Listener?.OnTerminalDisconnect(terminal);
        }

        internal void Trace(string line)
        {
            foreach (var file in new[] { TraceFile, CertificationFile })
                if (file != null)
                    lock (this) File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + Port + " " + line + Environment.NewLine);
        }
    }
}
