/*
 * CTEPDeviceManager owns one library Service and takes its callbacks through both listener
 * interfaces. Each terminal that connects becomes a CTEPPosDevice, stored in a dictionary keyed by
 * Terminal and announced through DeviceConnected. Terminal events are translated to
 * CTEPTerminalEvents and passed to the devices, and each device passes them on to the transaction
 * it is running. CTEPPosDevice turns the library's answer callbacks into tasks capped at 60
 * seconds. CTEPTransaction sends one sale and is the device's Running transaction from Start until
 * Dispose. Every use of the dictionary locks on the dictionary itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CTEPDotNetLib;
using CTEPDotNetLib.Transactions.Balance;
using CTEPDotNetLib.Transactions.Retail;

namespace EFTServer.Comm.CTEP
{
    /// <summary>Runs the CTEP library on a port; each terminal connecting in becomes a CTEPPosDevice.</summary>
    public class CTEPDeviceManager : IServiceListener, IServiceNotificationsListener
    {
        /// <summary>
        /// Null before InitLibrary and after ExitLibrary; InitLibrary builds a new service only
        /// while it is null.
        /// </summary>
        private Service _service;
        private int _port;
        private readonly Dictionary<Terminal, CTEPPosDevice> _devices = new Dictionary<Terminal, CTEPPosDevice>();

        public Action<CTEPPosDevice> DeviceConnected { get; set; }

        /// <summary>
        /// Starts listening; a second call while the library runs listens again on the same service.
        /// A currency that is not an ISO code leaves the choice to the card.
        /// </summary>
        public void InitLibrary(int port, string currency, string logDirectory, bool deviceLogging)
        {
            // Port, currency and logging apply only when the service is created. After
            // InitLibrary(1234, …), a call to InitLibrary(5678, …) restarts listening on 1234
            // until ExitLibrary clears _service.
            if (_service == null)
            {
                _port = port;
                _service = new Service(port, this, this);
                if (currency != null && currency.Length == 3)
                    _service.setCurrencyCode(currency);
                if (deviceLogging)
                    _service.enableTraceLogging(logDirectory);
                else
                    _service.disableTraceLogging();
            }
            _service.startService();
        }

        /// <summary>Stops listening; the devices it drops raise no OnDisconnect, as nothing was lost.</summary>
        public void ExitLibrary()
        {
            // Cleared before stopping, so a later InitLibrary builds a fresh service with its new
            // settings.
            var service = _service;
            _service = null;
            // Emptied before stopService, so OnTerminalDisconnect finds none of these terminals
            // and returns early.
            lock (_devices) _devices.Clear();
            service?.stopService();
            service?.Dispose();
        }

        public void OnServiceStart() { }
        public void OnServiceStop() { }
        public void OnServiceError() { }

        public void OnTerminalConnect(Terminal terminal)
        {
            // Without notifications the terminal's events would not reach OnTerminalEvent.
            terminal.enableNotifications(true);
            var device = new CTEPPosDevice(terminal, _port);
            // The indexer replaces any device already stored for the same terminal.
            lock (_devices) _devices[terminal] = device;
            // Announced before the first Progress, so a subscriber that attaches OnProgress here
            // also receives WaitingCommand.
            DeviceConnected?.Invoke(device);
            device.Progress(CTEPTerminalEvents.WaitingCommand);
        }

        public void OnTerminalDisconnect(Terminal terminal)
        {
            CTEPPosDevice device;
            lock (_devices)
            {
                // A terminal that is not in the dictionary, for example one dropped by
                // ExitLibrary, gets no Disconnected call.
                if (!_devices.TryGetValue(terminal, out device)) return;
                _devices.Remove(terminal);
            }
            // Raised outside the lock, so OnDisconnect handlers run without holding the
            // dictionary.
            device.Disconnected();
        }

        public void OnTerminalEvent(TerminalEvent terminalEvent)
        {
            // KeyPressed maps to ButtonPress and TerminalIdle to Idle; every other type is matched
            // by its name. Enum.Parse throws ArgumentException for a name that CTEPTerminalEvents
            // lacks.
            var progress = terminalEvent.type() == TerminalEvents.KeyPressed ? CTEPTerminalEvents.ButtonPress
                : terminalEvent.type() == TerminalEvents.TerminalIdle ? CTEPTerminalEvents.Idle
                : (CTEPTerminalEvents)Enum.Parse(typeof(CTEPTerminalEvents), terminalEvent.type().ToString());
            List<CTEPPosDevice> devices;
            // A snapshot, so Progress and the handlers it calls run outside the lock.
            lock (_devices) devices = _devices.Values.ToList();
            foreach (var device in devices)
                device.Progress(progress);
        }
    }

    public class CTEPPosDevice
    {
        /// <summary>
        /// The device tasks below end in a TimeoutException when the terminal gives no answer
        /// within this time.
        /// </summary>
        private static readonly TimeSpan AnswerTimeout = TimeSpan.FromSeconds(60);
        internal readonly Terminal Terminal;
        /// <summary>
        /// Set by CTEPTransaction.Start and cleared by its Dispose; Progress forwards events to it.
        /// </summary>
        internal CTEPTransaction Running;

        public string Id { get; }
        public string Identifier => Terminal.identifier();
        public string Model => Terminal.model();
        public string SerialNumber => Terminal.serialNumber();
        public string SoftwareVersion => Terminal.softwareVersion();
        public string ConnectionDescription { get; }
        public string DeviceType => "CTEP";

        public event Action OnDisconnect;
        public event Action<CTEPTerminalEvents> OnProgress;

        internal CTEPPosDevice(Terminal terminal, int port)
        {
            Terminal = terminal;
            // Prefixed with "CTEP:" and followed by the terminal's identifier.
            Id = "CTEP:" + terminal.identifier();
            ConnectionDescription = "TCP port " + port;
        }

        internal void Progress(CTEPTerminalEvents progress)
        {
            OnProgress?.Invoke(progress);
            // The device's own subscribers are called first, then the running transaction's
            // handler.
            Running?.OnProgress?.Invoke(progress);
        }

        internal void Disconnected() => OnDisconnect?.Invoke();

        public CTEPTransaction CreateTransaction(string merchantReference, int amountInCents, TransactionTypeEnum type, int requestId) =>
            new CTEPTransaction(this, merchantReference, amountInCents, type, requestId);

        public Task<CTEPTransactionResult> GetLastTransactionResult()
        {
            // Continuations run asynchronously, so code awaiting the task does not run inside the
            // library's callback.
            var answer = new TaskCompletionSource<CTEPTransactionResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            LastTransactionStatusTransaction.send(Terminal, result => answer.TrySetResult(CTEPTransactionResult.From(result)));
            return answer.Task.WaitAsync(AnswerTimeout);
        }

        /// <summary>The counters of one acquirer; throws when the terminal refuses.</summary>
        public Task<IEnumerable<CTEPFinancialCounterInfo>> GetBalanceTerminalConsultation(string acquirerId)
        {
            var answer = new TaskCompletionSource<IEnumerable<CTEPFinancialCounterInfo>>(TaskCreationOptions.RunContinuationsAsynchronously);
            BalanceTerminalConsultationTransaction.send(Terminal, acquirerId, result =>
            {
                // Any code other than None faults the task with "code - description".
                if (result.error().code() != CTEPErrorCode.None)
                {
                    answer.TrySetException(new InvalidOperationException(result.error().code() + " - " + result.error().description()));
                    return;
                }
                // ToList reads every counter inside the callback. A brand identifier that does not
                // parse becomes NotAvailable.
                answer.TrySetResult(result.financialCounterInfos().Select(counter => new CTEPFinancialCounterInfo
                {
                    Name = counter.accountedService().ToString(),
                    TerminalIdentifier = counter.terminalIdentifier(),
                    CardBrand = Enum.TryParse(counter.cardBrandIdentifier(), out CardBrandIdentifier brand) ? brand : CardBrandIdentifier.NotAvailable,
                    CardBrandName = counter.cardBrandName(),
                    TransactionsNumber = counter.transactionsNumber(),
                    CumulativeTotalAmount = (decimal)counter.cumulativeTotalAmount(),
                    CurrencyCode = counter.currencyCode(),
                    PeriodNumber = counter.periodNumber(),
                    PeriodOpeningDate = counter.periodOpeningDate(),
                }).ToList());
            });
            return answer.Task.WaitAsync(AnswerTimeout);
        }
    }

    /// <summary>One payment or refund on a device: Start sends it, OnCompleted gets the terminal's answer.</summary>
    public class CTEPTransaction : IDisposable
    {
        private readonly CTEPPosDevice _device;
        private readonly TransactionTypeEnum _type;

        public string MerchantReference { get; }
        public int AmountValue { get; }
        public SaleSystemActionIdentifier SaleSystemActionIdentifier { get; }
        public Action<CTEPTerminalEvents> OnProgress { get; set; }
        public Action<CTEPTransactionResult> OnCompleted { get; set; }

        internal CTEPTransaction(CTEPPosDevice device, string merchantReference, int amountInCents, TransactionTypeEnum type, int requestId)
        {
            _device = device;
            _type = type;
            MerchantReference = merchantReference;
            AmountValue = amountInCents;
            // The request id is split into four bytes, most significant first; 258 gives 0, 0, 1,
            // 2.
            SaleSystemActionIdentifier = new SaleSystemActionIdentifier((byte)(requestId >> 24), (byte)(requestId >> 16), (byte)(requestId >> 8), (byte)requestId);
        }

        public void Start()
        {
            // Set before sending, so progress events raised during the sale reach OnProgress.
            _device.Running = this;
            new SaleTransaction()
                .setProprietaryData(Encoding.ASCII.GetBytes(MerchantReference ?? "").ToList())
                .set(SaleSystemActionIdentifier)
                .set(new SaleResultDelegate(result => OnCompleted?.Invoke(CTEPTransactionResult.From(result))))
                .send(_device.Terminal, _type == TransactionTypeEnum.Refund ? SaleAction.Refund : SaleAction.Sale, AmountValue / 100.0);
        }

        /// <summary>The terminal abandons the sale and answers it as cancelled.</summary>
        public void CancelTransaction() => _device.Terminal.resetTransaction();

        /// <summary>
        /// Clears Running only if it still points here, so disposing an older transaction cannot
        /// detach a newer one.
        /// </summary>
        public void Dispose()
        {
            if (_device.Running == this) _device.Running = null;
        }
    }
}
