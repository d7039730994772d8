/*
 * Drives the payment library as a whole: it starts and stops the library, registers apps and
 * devices, and asks for cancels or refunds by PSP reference or by tender reference. The async
 * methods hand a same-named overload and its arguments to Taskhelper.CallbackToTask and return the
 * Task it gives back. Library log callbacks go to OnLogMessage, and device state callbacks are
 * raised through OnDeviceStateChanged with a new AdyenPosDevice wrapper each time.
 */
using System;
using System.Threading.Tasks;
using Adyen;

namespace EFTServer.Comm.Adyen
{
    public partial class AdyenPosLibrary
    {
        private POS _pos;
        private readonly PosHelper _posHelper;
        public event Action<AdyenPosDevice, string> OnDeviceStateChanged;

        private Action<string, Exception> _onLogMessage;
        public Action<string, Exception> OnLogMessage
        {
            get { return _onLogMessage; }
            set { _onLogMessage = value; }
        }

        private void PedStateChange(PedDevice device, ref string state)
        {
            if (OnDeviceStateChanged != null)
            {
                // Every event gets a new wrapper, so subscribers receive a different object each
                // time, even for the same device.
                OnDeviceStateChanged(new AdyenPosDevice(device, _posHelper), state);
            }
        }

        private void LibraryLog(ref string header, ref string data)
        {
            // Header and data are joined with a single space and logged with a null exception.
            OnLogMessage?.Invoke($"{header} {data}", null);
        }

        public bool InitLibrary(string appName, bool displayDebugConsole, bool executeInTestEnviroment, LoggingFlag loggingFlag)
        {
            var logging = "I";
            var loggingString = Enum.GetName(typeof(LoggingFlag), loggingFlag);
            if (loggingString != null)
            {
                logging = loggingString[0].ToString() ?? "";

            }
            // Printers are always requested with AllPrintersOn; the debug console flag becomes 1
            // or 0.
            int initFlags = _pos.GetInitFlags(logging, (int)InitLibraryFlag.AllPrintersOn, displayDebugConsole ? 1 : 0);

            // The environment argument is 1 for test and 2 otherwise.
            int initLibraryResult = _pos.InitLibrary(executeInTestEnviroment ? 1 : 2, "", appName, initFlags, "");
            // Results 0 and 5 both count as success. Any other code throws AdyenException, with
            // that code as the library code and its description as the message.
            switch (initLibraryResult)
            {
                case 0:
                    return true;
                case 5:
                    return true;
                default:
                    throw new AdyenException(_posHelper.GetLIBresultStr(initLibraryResult), 0, 0, initLibraryResult, _posHelper);
            }
        }

        public void ExitLibrary()
        {
            try
            {
                // Any exception from the library is caught and discarded, so this method never
                // throws.
                _pos.ExitLibrary();
            }
            catch (Exception)
            {
            }
        }

        public Task<AdyenPosApp> RegisterApp(string merchantAccount, string username, string password, string applicationId)
        {
            return Taskhelper.CallbackToTask<AdyenPosApp, string, string, string, string>(RegisterApp, merchantAccount, username, password, applicationId);
        }

        public Task<AdyenPosDevice> RegisterDevice(string deviceAddress, string device)
        {
            return Taskhelper.CallbackToTask<AdyenPosDevice, string, string>(RegisterDevice, deviceAddress, device);
        }

        public Task<AdyenPosDevice> RegisterDeviceWithStore(string deviceAddress, string device, string store)
        {
            return Taskhelper.CallbackToTask<AdyenPosDevice, string, string, string>(RegisterDeviceWithStore, deviceAddress, device, store);
        }

        public Task<CancelOrRefundResponse> CancelOrRefundPspReference(string merchantAccount, string pspReference, string reference)
        {
            return Taskhelper.CallbackToTask<CancelOrRefundResponse, string, string, string>(CancelOrRefundPspReference, merchantAccount, pspReference, reference);
        }
        public Task<CancelOrRefundResponse> CancelOrRefundTenderReference(string uniqueTerminalId, string tenderReference, string reference, string merchantAccount)
        {
            return Taskhelper.CallbackToTask<CancelOrRefundResponse, string, string, string, string>(CancelOrRefundTenderReference, uniqueTerminalId, tenderReference, reference, merchantAccount);
        }
    }

    public class CancelOrRefundResponse
    {
        public CancelOrRefundResponse(string pspReference, string response, string errorMessage)
        {
            PspReference = pspReference;
            Response = response;
            ErrorMessage = errorMessage;
        }

        public string PspReference { get; set; }
        public string Response { get; set; }
        public string ErrorMessage { get; set; }
    }

}
