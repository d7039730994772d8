// Stands in for the part of the CTEP library's Service that lives in its native half:
// construction, start, certification/trace settings and the connected terminals.
using System.Collections.ObjectModel;
using System.IO;

namespace CTEPDotNetLib
{
    public partial class Service
    {
        public unsafe Service(int port, IServiceListener serviceListener, IServiceNotificationsListener serviceNotificationsListener)
        {
            _serviceListener = serviceListener;
            _serviceNotificationsListener = serviceNotificationsListener;
            _myService = Module1.Create(new Engine(port, serviceListener, serviceNotificationsListener));
            addService(this);
        }

        /// <summary>Listens on the port; the terminal connects in and OnTerminalConnect follows.</summary>
        public unsafe void startService() => Module1.Get(_myService).Start();

        /// <summary>Every message exchanged with the terminal is also written to directory/file.</summary>
        public unsafe void enableCertificationMode(string directory, string file) =>
            Module1.Get(_myService).CertificationFile = Path.Combine(directory, file);

        /// <summary>Writes the exchange with the terminal to ctep.log in the directory.</summary>
        public unsafe void enableTraceLogging(string directory) =>
            Module1.Get(_myService).TraceFile = Path.Combine(directory, "ctep.log");

        /// <summary>ISO 4217 code sent with each sale; empty lets the terminal choose by card.</summary>
        public unsafe void setCurrencyCode(string currencyCode) => Module1.Get(_myService).CurrencyCode = currencyCode ?? "";

        public unsafe ReadOnlyCollection<Terminal> getConnectedTerminals() => Module1.Get(_myService).Terminals.AsReadOnly();
    }
}
