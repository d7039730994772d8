// Stand-in for the Adyen POS library (the COM server "POS" with its feedback events) and the
// payment service behind it, written from the calls the wrapper in 006 makes. There is no COM
// and no network: requests are answered here from their own data, and every answer that the
// library gives by callback comes later on a background thread, as the library's would.
// The payment terminal (PED) is stood in by PedDevice; the rules a tender follows are in Tender.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Adyen
{
    public class POS
    {
        // Library result codes (GetLIBresultStr), PED codes (GetPEDresultStr), PSP codes (GetPSPresultStr).
        internal const int OK = 0, NotInitialised = 1, InvalidParameter = 2, NotRegistered = 3, UnknownReference = 4,
            AlreadyInitialised = 5, NoEnvironment = 6, Busy = 7, NotWaiting = 8, NotInProgress = 9;
        static readonly string[] LibTexts = { "OK", "Library not initialised", "Invalid parameter", "Application or merchant account not registered",
            "Unknown tender reference", "Library already initialised", "Only the test environment is available", "Device busy",
            "The device is not waiting for this answer", "Tender not in progress" };
        internal const int NoDevice = 1;
        static readonly string[] PedTexts = { "OK", "No device answers at this address" };
        internal const int BadCredentials = 1, UnknownPspReference = 2, AlreadyCancelled = 3;
        static readonly string[] PspTexts = { "OK", "Invalid user name or password", "Unknown PSP reference", "Already cancelled or refunded" };

        /// <summary>
        /// How long the shopper takes to present a card (and the payment service to answer a gift
        /// card), and how long the PED waits for the host.
        /// </summary>
        internal const int ShopperMs = 400, HostMs = 60000;
        const string LogLevels = "EWID";
        /// <summary>The currencies of the stand-in's merchant accounts.</summary>
        internal static readonly string[] Currencies = { "EUR" };

#pragma warning disable CS0067 // LibraryException, RefundCB, TenderDCC and TenderPrintReceipt2: this stand-in has nothing that raises them
        public event comFeedback_CancelOrRefundCBEventHandler CancelOrRefundCB;
        public event comFeedback_CreateTenderCBEventHandler CreateTenderCB;
        public event comFeedback_ExitLibraryCBEventHandler ExitLibraryCB;
        public event comFeedback_GiftCardBalanceAcquiredEventHandler GiftCardBalanceAcquired;
        public event comFeedback_GiftCardBalanceInquiryCBEventHandler GiftCardBalanceInquiryCB;
        public event comFeedback_GiftCardLoadCBEventHandler GiftCardLoadCB;
        public event comFeedback_InitLibraryCBEventHandler InitLibraryCB;
        public event comFeedback_LibraryExceptionEventHandler LibraryException;
        public event comFeedback_LibraryLogEventHandler LibraryLog;
        public event comFeedback_PedStateChangeEventHandler PedStateChange;
        public event comFeedback_RefundCBEventHandler RefundCB;
        public event comFeedback_RegisterAppCBEventHandler RegisterAppCB;
        public event comFeedback_RegisterPedCBEventHandler RegisterPedCB;
        public event comFeedback_ShowScreenCBEventHandler ShowScreenCB;
        public event comFeedback_TenderAdditionalDataEventHandler TenderAdditionalData;
        public event comFeedback_TenderCheckSignatureEventHandler TenderCheckSignature;
        public event comFeedback_TenderDCCEventHandler TenderDCC;
        public event comFeedback_TenderFinalEventHandler TenderFinal;
        public event comFeedback_TenderPrintReceiptEventHandler TenderPrintReceipt;
        public event comFeedback_TenderPrintReceiptEventHandler TenderPrintReceipt2;
        public event comFeedback_TenderProgressEventHandler TenderProgress;
        public event comFeedback_TxStoreReportCBEventHandler TxStoreReportCB;
#pragma warning restore CS0067

        internal bool Initialised;
        int _logLevel;
        bool _console;
        long _pspSequence;
        readonly List<string> _merchants = new List<string>();
        readonly List<PedDevice> _devices = new List<PedDevice>();
        /// <summary>Gift-card balances in minor units, per card number (kept by the payment service).</summary>
        readonly Dictionary<string, int> _giftBalances = new Dictionary<string, int>();

        public string GetLIBresultStr(int result) => Text(LibTexts, result);
        public string GetPEDresultStr(int result) => Text(PedTexts, result);
        public string GetPSPresultStr(int result) => Text(PspTexts, result);
        static string Text(string[] texts, int result) => result >= 0 && result < texts.Length ? texts[result] : "Unknown result " + result;

        /// <summary>Packs the log level (first letter of E(rror), W(arning), I(nfo), D(ebug)), the init flags and the debug console.</summary>
        public int GetInitFlags(string logging, int initFlags, int debugConsole)
        {
            return (LogLevels.IndexOf(logging ?? "-", StringComparison.Ordinal) + 1) << 8 | (initFlags & 0x7f) << 1 | (debugConsole & 1);
        }

        /// <summary>environment: 1 test, 2 live; the two other strings are passed empty by the wrapper.</summary>
        public int InitLibrary(int environment, string reserved, string appName, int initFlags, string reserved2)
        {
            if (Initialised) return AlreadyInitialised;
            if (string.IsNullOrEmpty(appName)) return InvalidParameter;
            if (environment != 1) return NoEnvironment;
            _logLevel = initFlags >> 8;
            _console = (initFlags & 1) == 1;
            Initialised = true;
            Log('I', "InitLibrary", appName);
            Later(() => InitLibraryCB?.Invoke());
            return OK;
        }

        public int ExitLibrary()
        {
            if (!Initialised) return NotInitialised;
            Initialised = false;
            lock (_merchants) _merchants.Clear();
            lock (_devices) _devices.Clear();
            Log('I', "ExitLibrary", "");
            Later(() => ExitLibraryCB?.Invoke());
            return OK;
        }

        /// <summary>Registers the application for a merchant account; any non-empty user name and password are accepted.</summary>
        public int RegisterApp(string merchantAccount, string userName, string password, string appId)
        {
            if (!Initialised) return NotInitialised;
            if (string.IsNullOrEmpty(merchantAccount)) return InvalidParameter;
            Later(() =>
            {
                // Here, the credentials are only checked for being non-empty, unlike the real
                // payment service, which checks them against the merchant account.
                var psp = string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password) ? BadCredentials : OK;
                if (psp == OK) lock (_merchants) if (!_merchants.Contains(merchantAccount)) _merchants.Add(merchantAccount);
                Log(psp == OK ? 'I' : 'E', "RegisterApp", merchantAccount + " " + GetPSPresultStr(psp));
                RegisterAppCB?.Invoke(psp == OK ? new AppInfoClass(Currencies, Merchants()) : null, OK, OK, psp, psp == OK ? "" : GetPSPresultStr(psp));
            });
            return OK;
        }

        public int RegisterPed(string address, string name) => RegisterPedWithStore(address, name, "");

        /// <summary>Connects to the PED at address; the stand-in PED answers at any non-empty address.</summary>
        public int RegisterPedWithStore(string address, string name, string store)
        {
            if (!Initialised) return NotInitialised;
            if (Merchants().Count == 0) return NotRegistered;
            Later(() =>
            {
                PedDevice ped = null;
                if (!string.IsNullOrWhiteSpace(address))
                    lock (_devices)
                    {
                        ped = _devices.Find(d => d.Address == address);
                        if (ped == null) _devices.Add(ped = new PedDevice(this, address, name, store, _devices.Count + 1));
                    }
                Log(ped != null ? 'I' : 'E', "RegisterPed", address + " " + GetPEDresultStr(ped != null ? OK : NoDevice));
                RegisterPedCB?.Invoke(ped, OK, ped != null ? OK : NoDevice, OK, ped != null ? "" : GetPEDresultStr(NoDevice));
                ped?.SetState("Ready");
            });
            return OK;
        }

        public int CancelOrRefundPspReference(string merchantAccount, string pspReference, string reference)
        {
            return CancelOrRefund(merchantAccount, t => t.PspReference == pspReference);
        }

        public int CancelOrRefundTenderReference(string uniqueTerminalId, string tenderReference, string reference, string merchantAccount)
        {
            return CancelOrRefund(merchantAccount, t => t.Ped.TerminalId == uniqueTerminalId && t.Reference == tenderReference);
        }

        /// <summary>Asks the payment service to cancel (or refund) an approved tender once.</summary>
        int CancelOrRefund(string merchantAccount, Func<Tender, bool> match)
        {
            if (!Initialised) return NotInitialised;
            if (!Merchants().Contains(merchantAccount)) return NotRegistered;
            Later(() =>
            {
                Tender tender;
                lock (_devices) tender = _devices.SelectMany(d => d.Stored()).FirstOrDefault(t => t.MerchantAccount == merchantAccount && t.PspReference != null && match(t));
                var psp = tender == null ? UnknownPspReference : tender.VoidRequested ? AlreadyCancelled : OK;
                if (psp == OK) tender.VoidRequested = true;
                Log(psp == OK ? 'I' : 'E', "CancelOrRefund", (tender?.PspReference ?? "") + " " + GetPSPresultStr(psp));
                CancelOrRefundCB?.Invoke(new CancelOrRefundReferenceClass(tender?.PspReference ?? "", psp == OK ? "cancelOrRefund received" : ""), OK, OK, psp, psp == OK ? "" : GetPSPresultStr(psp));
            });
            return OK;
        }

        internal List<string> Merchants()
        {
            lock (_merchants) return _merchants.ToList();
        }

        internal string NextPspReference() => (8800000000000000 + Interlocked.Increment(ref _pspSequence)).ToString();

        internal int GiftBalance(string card)
        {
            lock (_giftBalances) return _giftBalances.TryGetValue(card, out var balance) ? balance : 0;
        }

        /// <summary>Adds delta to the card's balance unless that would take it below zero.</summary>
        internal bool MoveGiftBalance(string card, int delta)
        {
            lock (_giftBalances)
            {
                var balance = GiftBalance(card) + delta;
                if (balance < 0) return false;
                _giftBalances[card] = balance;
                return true;
            }
        }

        internal void Log(char level, string context, string message)
        {
            if (LogLevels.IndexOf(level) >= _logLevel) return;
            if (_console) Console.Error.WriteLine($"[{level}] {context}: {message}");
            LibraryLog?.Invoke(ref context, ref message);
        }

        internal static void Later(Action action) => new Thread(() => action()) { IsBackground = true }.Start();

        internal void RaiseCreated(Tender t, int kind)
        {
            if (kind == 1) GiftCardLoadCB?.Invoke(t, OK, OK, OK, "");
            else if (kind == 2) GiftCardBalanceInquiryCB?.Invoke(t, OK, OK, OK, "");
            else CreateTenderCB?.Invoke(t, OK, OK, OK, "");
        }
        internal void RaiseProgress(Tender t, ResponseHdr h) => TenderProgress?.Invoke(t.Ped, t, h);
        internal void RaiseAdditionalData(Tender t, ResponseHdr h) => TenderAdditionalData?.Invoke(t.Ped, t, h);
        internal void RaiseCheckSignature(Tender t, ResponseHdr h) => TenderCheckSignature?.Invoke(t.Ped, t, h);
        internal void RaiseBalanceAcquired(Tender t, ResponseHdr h) => GiftCardBalanceAcquired?.Invoke(t.Ped, t, h);
        internal void RaisePrintReceipt(Tender t, Receipts r) => TenderPrintReceipt?.Invoke(t.Ped, t, r);
        internal void RaiseFinal(Tender t, FinalResponse f) => TenderFinal?.Invoke(t.Ped, t, f);
        internal void RaisePedState(PedDevice d, string state) => PedStateChange?.Invoke(d, ref state);
        internal void RaiseStoreReport(TxStoreReport r) => TxStoreReportCB?.Invoke(r, OK, OK, OK, "");
        internal void RaiseShowScreen(int screen) => ShowScreenCB?.Invoke(screen, OK, OK, OK, "");
    }
}
