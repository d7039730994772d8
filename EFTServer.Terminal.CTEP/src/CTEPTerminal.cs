/*
 * Runs a CTEP payment terminal behind the ITerminal interface. It starts the device library
 * listening on a port, waits for a device to connect, and then drives payments, refunds, receipt
 * reprints and acquirer balance reports through that device. Each operation sets IsBusy, ties its
 * cancellation token to Abort, shows progress through OnDisplayMessage and hands receipts to
 * OnPrintReceipt. Payments and refunds share ProcessTransaction, which waits for the device to
 * report idle, starts the transaction and awaits its completion callback. A disconnect during a
 * transaction is handled in one of two ways: by waiting for a reconnect and reading the device's
 * last result, or by letting the operator approve or reject the sale by hand. Acquirer IDs seen in
 * results are stored in the configuration, and reconciliation queries exactly those IDs.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using EFTServer.Comm.CTEP;

namespace EFTServer.Terminal.CTEP
{
    /// <summary>
    /// The flags list the operations this class offers to the host. Connect reads the Interface
    /// value of this attribute back through Helper to name the folder that holds the device
    /// library's logs.
    /// </summary>
    [EFTTerminal("CTEP", TerminalType.Terminal, TerminalSupport.StartTransaction | TerminalSupport.Reprint | TerminalSupport.Reconciliation | TerminalSupport.FullReconciliation)]
    public class CTEPTerminal : ITerminal
    {
        /// <summary>
        /// Cast from the IConfiguration given to Init. It holds the currency, the device logging
        /// flag, the RequestId counter and the acquirer ID list used by reconciliation, and it is
        /// saved whenever either of the last two changes.
        /// </summary>
        private Configuration _configuration;
        private CTEPDeviceManager _ctep;
        /// <summary>
        /// Set by the DeviceConnected callback and null until a device has connected, so the device
        /// calls below rely on Connect having completed first.
        /// </summary>
        private CTEPPosDevice _device;
        private bool _testEnvironment;
        /// <summary>
        /// The payment or refund transaction created by SendPayment or SendRefund. Abort cancels
        /// it, and HandleDisconnect compares its identifier with the recovered last result.
        /// </summary>
        private CTEPTransaction _transaction;
        /// <summary>
        /// Device details collected on each connection and returned as the same list by
        /// TerminalInfo. Entries are only appended after Init, so a reconnect adds a second set of
        /// lines.
        /// </summary>
        private List<string> _status;
        /// <summary>
        /// Signals that the device can take a command. It is created set so the first transaction
        /// does not wait, reset just before each transaction starts, and set again from the
        /// device's Idle or WaitingCommand progress.
        /// </summary>
        private ManualResetEvent _idleEvent;
        private Delayed _delayed;

        /// <summary>
        /// Maps acquirer IDs as returned by the device to display names for the reconciliation
        /// receipt; an ID not in this table is printed as the raw ID.
        /// </summary>
        private readonly Dictionary<string, string> _acquirers = new Dictionary<string, string>
        {
            { "00003400", "American Express" },
            { "00004000", "BCC" },
            { "00004100", "BNPP FORTIS" },
            { "00006000", "Elavon via CCV" },
            { "00006100", "EuroPaySol" },
            { "00006200", "Sodexo" },
            { "00006201", "Edenred" },
            { "00059671", "Europabank" },
            { "00059950", "Elavon" },
            { "00070000", "Buy Way" },
            { "01000001", "EMS" },
            { "52800002", "CCVPay CTAP" },
            { "52800003", "Worldline NL" },
            { "52800004", "Worldline PLC NL" },
            { "67300110", "Equens CTAP" },
            { "67300120", "WL AMEX" },
            { "05604200", "SIX" },
            { "05606300", "Loyaltek" },
            { "99900001", "Worldline EUROPE" },
            { "99900002", "CCVPay" },
            { "99900003", "Worldline BCMC" },
            { "99900005", "EMS FD EUROPE" },
            { "99900006", "Prepaid Financial Services (PFS)" },
            { "99900007", "Ingenico" },
            { "99900010", "Monext" },
            { "99900020", "Natixis" },
            { "99900021", "B+S Card Service" },
            { "70300001", "Reserved" },
            { "20300001", "Worldline CZ" }
        };

        public string Id { get; set; }
        public RecoveryDelegate OnRecovery { private get; set; }
        public DisplayMessageDelegate OnDisplayMessage { private get; set; }
        public PrintReceiptDelegate OnPrintReceipt { private get; set; }
        public LogLineDelegate OnLogLine { private get; set; }
        public bool Connected { get; private set; }
        public Action OnStateChanged { get; set; }
        public bool IsBusy { get; private set; }
        public JournalPrinterDelegate OnJournalPrinter { get; set; }
        public EJournalDelegate OnEJournal { get; set; }

        /// <summary>
        /// Only prepares state and registers the DeviceConnected callback; no connection is made
        /// here, so Connect must follow. It completes with true, and an exception during setup is
        /// thrown to the caller.
        /// </summary>
        public Task<bool> Init(string id, ISocketCreator socketCreator, IConfiguration configuration, bool testEnvironment, ITerminalHost host)
        {
            try
            {
                WriteToLog("Init " + id);
                IsBusy = true;
                _delayed = new Delayed();
                _idleEvent = new ManualResetEvent(true);
                Id = id;
                _status = new List<string>();
                _ctep = new CTEPDeviceManager();
                // The configuration must be this project's Configuration type, since `as` gives
                // null otherwise and Connect reads Currency from it.
                _configuration = configuration as Configuration;
                _testEnvironment = testEnvironment;
                // Runs each time the library reports a device, including after a reconnect. It
                // replaces _device and records its details, and setting Connected here is what
                // ends the polling loops in Connect and HandleDisconnect.
                _ctep.DeviceConnected = device =>
                {
                    _device = device;
                    WriteToLog("Device connected: " + device.Id);
                    WriteToLog("Identifier: " + device.Identifier);
                    WriteToLog("Model: " + device.Model);
                    WriteToLog("SerialNumber: " + device.SerialNumber);
                    WriteToLog("Connection Description: " + device.ConnectionDescription);
                    WriteToLog("DeviceType: " + device.DeviceType);
                    WriteToLog("SoftwareVersion: " + device.SoftwareVersion);
                    _status.Add("DeviceId: " + device.Id);
                    _status.Add("Identifier: " + device.Identifier);
                    _status.Add("Model: " + device.Model);
                    _status.Add("SerialNumber: " + device.SerialNumber);
                    _status.Add("ConnectionDescription: " + device.ConnectionDescription);
                    _status.Add("DeviceType: " + device.DeviceType);
                    _status.Add("SoftwareVersion: " + device.SoftwareVersion);

                    // Each connected device gets DeviceOnDisconnect, which clears Connected and
                    // starts listening again.
                    _device.OnDisconnect += DeviceOnDisconnect;

                    _device.OnProgress += progress =>
                    {
                        WriteToLog($"OnProgress: {progress}");
                        // Only these two states mean the device can accept a new command. Other
                        // progress events are just logged here, while ProcessTransaction shows
                        // them to the user.
                        if (progress == CTEPTerminalEvents.Idle || progress == CTEPTerminalEvents.WaitingCommand)
                        {
                            // The set is handed to _delayed.Call with 1000 instead of running at
                            // once; ProcessTransaction waits on this event before starting each
                            // transaction.
                            _delayed.Call(() =>
                            {
                                WriteToLog("Idle: true");
                                _idleEvent.Set();
                            }, 1000);
                        }
                    };
                    Connected = true;
                    OnStateChanged?.Invoke();
                };

                return Task.FromResult(true);
            }
            finally
            {
                // The finally clears IsBusy both on return and when setup throws.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns the live _status list, so the caller also sees lines added by later connections.
        /// </summary>
        public Task<List<string>> TerminalInfo(CancellationToken abortToken)
        {
            return Task.FromResult(_status);
        }

        /// <summary>
        /// Starts the library listening and returns a task that polls Connected every 200 ms until
        /// DeviceConnected sets it or the token is cancelled. The task's result is Connected, so
        /// cancellation during polling gives false; a token already cancelled when Task.Run
        /// schedules the work gives a cancelled task instead.
        /// </summary>
        public Task<bool> Connect(CancellationToken token)
        {
            try
            {
                WriteToLog("Connect");
                IsBusy = true;
                // The port the device library listens on for the terminal to connect.
                const int listeningPort = 9000;

                var terminalInterface = Helper.GetTerminalAttribute(GetType()).Interface;

                var terminalLogs = TerminalLogsPath(terminalInterface);
                // Device-side logging is switched on in the test environment or when the
                // configuration asks for it. The currency is passed in its string form.
                _ctep.InitLibrary(listeningPort, _configuration.Currency.ToString(),
                    terminalLogs, _testEnvironment || _configuration.DeviceLogging);

                WriteToLog("Listening for device on port " + listeningPort);

                return Task.Run(() =>
                {
                    while (!Connected && !token.IsCancellationRequested)
                    {
                        Thread.Sleep(200);
                    }

                    OnStateChanged?.Invoke();
                    return Connected;
                }, token);
            }
            finally
            {
                // IsBusy is cleared as soon as the polling task is handed back, not when a device
                // has connected.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Example: TerminalLogsPath("CTEP") gives TerminalPath("CTEP") followed by "Logs" and a
        /// trailing separator. The directory is created if absent, and CreateDirectory does nothing
        /// when it already exists.
        /// </summary>
        public static string TerminalLogsPath(string terminalInterface)
        {
            var ret = System.IO.Path.Combine(TerminalPath(terminalInterface), "Logs") + System.IO.Path.DirectorySeparatorChar;
            System.IO.Directory.CreateDirectory(ret);
            return ret;
        }

        /// <summary>
        /// Builds a per-interface folder under the machine-wide application data folder and creates
        /// it on every call. The trailing separator lets callers append file names directly.
        /// </summary>
        public static string TerminalPath(string terminalInterface)
        {
            var ret = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                   "LORROLIO", "EFTServer.NET", terminalInterface) + System.IO.Path.DirectorySeparatorChar;
            System.IO.Directory.CreateDirectory(ret);
            return ret;
        }

        /// <summary>
        /// Shuts down the device library and clears Connected without raising OnStateChanged. It
        /// returns true unless ExitLibrary throws.
        /// </summary>
        public Task<bool> Disconnect()
        {
            try
            {
                WriteToLog("Disconnect");
                IsBusy = true;
                _ctep.ExitLibrary();
                Connected = false;
                return Task.FromResult(true);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// This terminal takes no web callbacks; calling this method always throws
        /// NotSupportedException.
        /// </summary>
        public void WebCallback(string json)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Asks the device for its last transaction and reprints its receipts. On success the
        /// result carries that transaction's merchant reference and outcome, not the bucket's; any
        /// failure becomes a Failed result with the bucket's receipt number.
        /// </summary>
        public async Task<TransactionResult> SendReprint(IBucket bucket, CancellationToken token)
        {
            try
            {
                WriteToLog("Reprint started");
                IsBusy = true;
                // Cancelling the token calls Abort, which acts on _transaction, the payment or
                // refund object, and not on the device query made here.
                using (token.Register(Abort))
                {
                    try
                    {

                        OnDisplayMessage?.Invoke(this, ConfigRes.MSG_START_REPRINTING, null, Array.Empty<IButton>());

                        var lastTransaction = await _device.GetLastTransactionResult().ConfigureAwait(false);
                        var receipts = lastTransaction.Receipts;
                        // Learning the acquirer here lets a later reconciliation include it, even
                        // if it was first seen through a reprint.
                        AddAcquirerId(lastTransaction.AcquirerId);
                        var receipt = new List<EFTReceipt>();
                        // Each non-empty receipt is passed to the print callback as soon as it is
                        // built and is also returned; an empty receipt is skipped entirely.
                        if (receipts.CardHolderReceipt.Count > 0)
                        {
                            var cardHolderReceipt = new EFTReceipt(lastTransaction.MerchantReference, ReceiptType.Card,
                                receipts.CardHolderReceipt.Select(l => new PrintLine(l)), trim: true);
                            OnPrintReceipt?.Invoke(this, cardHolderReceipt);
                            receipt.Add(cardHolderReceipt);
                        }
                        if (receipts.MerchantReceipt.Count > 0)
                        {
                            var merchantReceipt = new EFTReceipt(lastTransaction.MerchantReference, ReceiptType.Merchant,
                                receipts.MerchantReceipt.Select(l => new PrintLine(l)), trim: true);
                            OnPrintReceipt?.Invoke(this, merchantReceipt);
                            receipt.Add(merchantReceipt);
                        }



                        // The card type comes from the AID when one is present. Only if that gives
                        // Unknown is the device's card brand tried, and a NotAvailable brand
                        // leaves it Unknown.
                        var cardType = lastTransaction.AID != null
                            ? CardTypeHelper.GetCardInfoByAId(lastTransaction.AID)
                            : CardType.Unknown;
                        if (cardType == CardType.Unknown)
                        {
                            var cardBrand = lastTransaction.CardBrand;
                            if (cardBrand != CardBrandIdentifier.NotAvailable)
                            {
                                cardType = ParseCardBrand(cardBrand);
                            }
                        }

                        var resultCode = lastTransaction.IsSuccess ? TransactionResultEnum.Success : TransactionResultEnum.Failed;
                        return new TransactionResult(resultCode, "", lastTransaction.MerchantReference,
                            receipts: receipt, cardType: cardType);
                    }
                    catch (Exception e)
                    {
                        // No last transaction was read, so the failure is reported against the
                        // bucket's receipt number.
                        return new TransactionResult(TransactionResultEnum.Failed,
                            e.InnerException?.Message ?? e.Message, bucket.ReceiptNumber);
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds a report from the device's balance counters, with one card entry per counter for
        /// each configured acquirer. With no acquirers learned yet, it returns an empty report
        /// tagged with the shift number and terminal Id.
        /// </summary>
        public async Task<ReconciliationReport> ReconciliationReport(IBucket bucket, CancellationToken token)
        {
            try
            {
                WriteToLog("Reconciliation started");
                IsBusy = true;
                using (token.Register(Abort))
                {
                    OnDisplayMessage?.Invoke(this, ConfigRes.MSG_PRINTING_SUMMARY_REPORT, null, Array.Empty<IButton>());

                    // In this class the list grows only through AddAcquirerId, so acquirers never
                    // seen in a completed transaction or a reprint are not queried.
                    var acquirerIds = _configuration.AcquirerIds;
                    var report = new ReconciliationReport($"{bucket.ShiftNumber}", Id);
                    if (acquirerIds == null || acquirerIds.Count == 0) return report;
                    foreach (var acquirerId in acquirerIds)
                    {
                        var counters = new List<CTEPFinancialCounterInfo>();
                        // A failed query for one acquirer counts as having no counters, so the
                        // remaining acquirers are still reported.
                        try
                        {
                            var list = await _device.GetBalanceTerminalConsultation(acquirerId).ConfigureAwait(false);
                            counters = list.ToList();
                        }
                        catch (Exception)
                        {
                            // no items
                        }

                        foreach (var counter in counters)
                        {
                            var cardType = ParseCardBrand(counter.CardBrand);
                            // Each counter is added with its transaction count and cumulative
                            // amount, and counters whose brand has no mapping become Unknown
                            // cards.
                            report.Add(new ReconciliationCard(cardType, true, counter.TransactionsNumber,
                                counter.CumulativeTotalAmount));
                        }
                    }

                    return report;
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Prints a reconciliation receipt laid out for 38 columns, with one block per configured
        /// acquirer listing each of its counters, and returns it as a merchant receipt. With no
        /// acquirers it reports success without printing anything.
        /// </summary>
        public async Task<TransactionResult> SendReconciliation(IBucket bucket, CancellationToken token)
        {
            try
            {
                WriteToLog("Reconciliation started");
                IsBusy = true;
                using (token.Register(Abort))
                {
                    OnDisplayMessage?.Invoke(this, ConfigRes.MSG_PRINTING_SUMMARY_REPORT, null, Array.Empty<IButton>());

                    var acquirerIds = _configuration.AcquirerIds;
                    if (acquirerIds == null || acquirerIds.Count == 0)
                        return new TransactionResult(TransactionResultEnum.Success, "", bucket.ReceiptNumber);

                    var lines = new List<PrintLine>();

                    // The title is centred within 19 columns rather than 38; for a 13-character
                    // title this gives PadLeft(9 + 6 = 15).
                    lines.Add(new PrintLine(ReceiptCenter(ConfigRes.RECONCILIATION_TITLE, 19), true, false, true));
                    lines.Add(new PrintLine());
                    lines.Add(new PrintLine(Receipt2Part("Datum", DateTime.Now.ToString()),
                        false, false, false));
                    lines.Add(new PrintLine(new string('-', 38), false, false, false));

                    foreach (var acquirerId in acquirerIds)
                    {
                        var counters = new List<CTEPFinancialCounterInfo>();
                        // Known IDs print their name from _acquirers; any other ID prints as
                        // itself.
                        var acquirerName = _acquirers.ContainsKey(acquirerId) ? _acquirers[acquirerId] : acquirerId;
                        lines.Add(new PrintLine(ReceiptCenter(acquirerName), true, false, true));
                        lines.Add(new PrintLine());
                        // As in ReconciliationReport, a failing query leaves the list empty. The
                        // receipt then prints the no-totals line for that acquirer instead of
                        // failing as a whole.
                        try
                        {
                            var list = await _device.GetBalanceTerminalConsultation(acquirerId).ConfigureAwait(false);
                            counters = list.ToList();
                        }
                        catch (Exception)
                        {
                            //no counters
                        }

                        if (counters.Count > 0)
                        {
                            foreach (var counter in counters)
                            {
                                lines.Add(new PrintLine(ReceiptCenter(counter.CardBrandName + " (" + counter.Name + ")"),
                                    true, false, false));
                                lines.Add(new PrintLine());
                                lines.Add(new PrintLine(
                                    Receipt2Part("Terminal", counter.TerminalIdentifier),
                                    false, false, false));
                                lines.Add(new PrintLine(new string('.', 38), false, false, false));
                                lines.Add(new PrintLine(
                                    Receipt2Part("Boekingsperiode", counter.PeriodNumber), false, false,
                                    false));
                                // A missing opening date gives null, which Receipt2Part prints as
                                // blanks; a missing closing date prints the current time instead.
                                lines.Add(new PrintLine(Receipt2Part("Van",
                                    counter.PeriodOpeningDate?.ToString()), false, false, false));
                                lines.Add(new PrintLine(Receipt2Part("Tot",
                                    counter.PeriodClosingDate?.ToString() ?? DateTime.Now.ToString()), false, false,
                                    false));
                                // N2 gives two decimals with group separators in the current
                                // culture, and the currency code follows with no space. For
                                // example, 1234.5 with code EUR prints 1,234.50EUR under an
                                // English culture.
                                lines.Add(new PrintLine(Receipt2Part("Bedrag",
                                    counter.CumulativeTotalAmount.ToString("N2") + counter.CurrencyCode), false, false,
                                    false));
                                lines.Add(new PrintLine(Receipt2Part("Transacties",
                                        $"{counter.TransactionsNumber}"), false, false,
                                    false));
                                lines.Add(new PrintLine());
                            }
                        }
                        else
                            lines.Add(new PrintLine(ConfigRes.RECONCILIATION_NO_CARD_TOTALS, false, false, false));

                        lines.Add(new PrintLine(new string('-', 38), false, false, false));
                    }

                    // The receipt has no merchant reference, and it is both printed and returned
                    // in the result.
                    var receipt = new EFTReceipt(null, ReceiptType.Merchant, lines, trim: true);

                    OnPrintReceipt?.Invoke(this, receipt);
                    return new TransactionResult(TransactionResultEnum.Success, "",
                        bucket.ReceiptNumber, receipt, cardType: CardType.Unknown);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Centres by left padding to size/2 plus half the text length, so "ABC" at size 38 becomes
        /// PadLeft(19 + 1 = 20): 17 spaces, then ABC. Null text gives size spaces, and text longer
        /// than the computed width is returned unchanged.
        /// </summary>
        private string ReceiptCenter(string text, int size = 38)
        {
            return text?.PadLeft((size / 2) + (text.Length / 2)) ?? new string(' ', size);
        }

        /// <summary>
        /// Puts text1 at the left and text2 right-aligned in the rest of a line of size characters,
        /// cutting text2 to fit, and treats null parts as empty. For example, "Van" with a
        /// 10-character date gives remain 35, so the date gets 25 spaces in front and the line is
        /// 38 long.
        /// </summary>
        private string Receipt2Part(string text1, string text2, int size = 38)
        {
            text1 = text1 ?? "";
            text2 = text2 ?? "";
            var remain = size - text1.Length;
            if (text2.Length > remain)
                text2 = text2.Substring(0, remain);
            text2 = text2.PadLeft(remain);

            return text1 + text2;
        }

        /// <summary>
        /// Starts a payment of the amount in cents and waits in ProcessTransaction for the device
        /// to complete it. The on-screen cancel button and a cancelled token both call Abort.
        /// </summary>
        public async Task<TransactionResult> SendPayment(int amountInCents, IBucket bucket, CancellationToken token)
        {
            try
            {
                WriteToLog("Payment started: " + amountInCents);
                IsBusy = true;
                using (token.Register(Abort))
                {

                    var button = new EFTButton(EFTButtonPosition.Center, ConfigRes.DlgCancel, _ => { Abort(); }, 180, false, true);
                    OnDisplayMessage?.Invoke(this, ConfigRes.MSG_BUSY_WITH_PAYMENT, null, new[] { button });
                    // RequestId is incremented before the transaction is created and the
                    // configuration is saved right after, so the new value is stored before the
                    // transaction runs. The using disposes _transaction once ProcessTransaction
                    // returns.
                    using (_transaction = _device.CreateTransaction(bucket.ReceiptNumber, amountInCents,
                               TransactionTypeEnum.Payment, ++_configuration.RequestId))
                    {
                        _configuration.Save(this);
                        return await ProcessTransaction(_device, _transaction).ConfigureAwait(false);
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Same flow as SendPayment but with the refund type; the cancel button here passes 50
        /// where the payment passes 180.
        /// </summary>
        public async Task<TransactionResult> SendRefund(int amountInCents, IBucket bucket, CancellationToken token)
        {
            try
            {
                WriteToLog("Refund started: " + amountInCents);
                IsBusy = true;
                using (token.Register(Abort))
                {
                    var button = new EFTButton(EFTButtonPosition.Center, ConfigRes.DlgCancel, _ => { Abort(); }, 50, false, true);
                    OnDisplayMessage?.Invoke(this, ConfigRes.MSG_BUSY_WITH_REFUND, null, new[] { button });
                    using (_transaction = _device.CreateTransaction(bucket.ReceiptNumber, amountInCents,
                               TransactionTypeEnum.Refund, ++_configuration.RequestId))
                    {
                        _configuration.Save(this);
                        return await ProcessTransaction(_device, _transaction).ConfigureAwait(false);
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Blocks until Disconnect finishes, which shuts down the device library.
        /// </summary>
        public void Dispose()
        {
            Disconnect().Wait();
        }

        private void WriteToLog(string message, Exception ex = null)
        {
            OnLogLine?.Invoke(message, ex);
        }

        /// <summary>
        /// Registered on each connected device in Init. After clearing Connected it calls Connect
        /// without awaiting it, so the library is started again and a new polling task runs while
        /// the connection is restored in the background.
        /// </summary>
        private void DeviceOnDisconnect()
        {
            Connected = false;
            OnStateChanged?.Invoke();
            Connect(CancellationToken.None);
        }

        /// <summary>
        /// Records a newly seen acquirer ID and saves the configuration only when the ID was
        /// actually added, so repeat transactions from the same acquirer do not save again. Blank
        /// IDs are ignored.
        /// </summary>
        private void AddAcquirerId(string acquirerId)
        {
            if (string.IsNullOrWhiteSpace(acquirerId)) return;
            if (_configuration.AcquirerIds == null)
                _configuration.AcquirerIds = new List<string>();
            if (!_configuration.AcquirerIds.Contains(acquirerId))
            {
                _configuration.AcquirerIds.Add(acquirerId);
                _configuration.Save(this);
            }
        }

        /// <summary>
        /// When _transaction is null this does nothing.
        /// </summary>
        private void Abort()
        {
            _transaction?.CancelTransaction();
        }

        /// <summary>
        /// Waits for idle, wires progress and completion callbacks onto the transaction, starts it
        /// and awaits the completion signal. Whatever completes the transaction (the device
        /// callback, a recovered last result or a manual choice) fills in the shared result, which
        /// starts as Problem and is overwritten by OnCompleted.
        /// </summary>
        private async Task<TransactionResult> ProcessTransaction(CTEPPosDevice device, CTEPTransaction transaction)
        {
            WriteToLog("WaitForIdle");
            // Waits up to 30000 ms for the device to report idle. The outcome of the wait is
            // ignored, so after a timeout the transaction is started anyway.
            _idleEvent.WaitOne(30000);
            WriteToLog("Device idle, continuing");
            var result = new TransactionResult(TransactionResultEnum.Problem, "Transaction result unknown",
                transaction.MerchantReference, transaction.AmountValue);
            CTEPTransactionResult ctepResult = null;

            var completed = new AsyncAutoResetEvent(false);
            // Shared with the progress callback: InsertCard sets it and ButtonPress clears it.
            // While it is set, messages are shown without a cancel button.
            var cardInserted = false;
            transaction.OnProgress = progress =>
                {
                    if (progress == CTEPTerminalEvents.InsertCard)
                        cardInserted = true;
                    if (progress == CTEPTerminalEvents.ButtonPress)
                        cardInserted = false;

                    // Idle and WaitingCommand show nothing, so the previous message stays on
                    // screen; every other event is translated into text.
                    if (progress == CTEPTerminalEvents.Idle || progress == CTEPTerminalEvents.WaitingCommand)
                        return;
                    var button = new EFTButton(EFTButtonPosition.Center, ConfigRes.DlgCancel,
                        _ => { Abort(); }, 50);
                    if (cardInserted) button = null;
                    OnDisplayMessage?.Invoke(this, Translate(progress), null, button);
                }
                ;
            transaction.OnCompleted = transactionResult =>
            {
                WriteToLog("OnCompleted: " + transactionResult.IsSuccess);
                ctepResult = transactionResult;
                AddAcquirerId(transactionResult.AcquirerId);
                result.Result = transactionResult.IsSuccess ? TransactionResultEnum.Success : TransactionResultEnum.Failed;
                // The merchant text is shown when present; otherwise the device's error text
                // becomes the message.
                result.Message = !string.IsNullOrWhiteSpace(transactionResult.MerchantText) ? transactionResult.MerchantText : transactionResult.CTEPError;
                var cardHolderReceiptText = transactionResult.Receipts.CardHolderReceipt;
                var merchantReceiptText = transactionResult.Receipts.MerchantReceipt;
                var receipts = new List<EFTReceipt>();
                if (cardHolderReceiptText != null && cardHolderReceiptText.Count > 0)
                {
                    var cardHolderReceipt = new EFTReceipt(transaction.MerchantReference, ReceiptType.Card,
                        cardHolderReceiptText.Select(l => new PrintLine(l)), trim: true);
                    OnPrintReceipt?.Invoke(this, cardHolderReceipt);
                    receipts.Add(cardHolderReceipt);
                }

                if (merchantReceiptText != null && merchantReceiptText.Count > 0)
                {
                    var merchantReceipt = new EFTReceipt(transaction.MerchantReference, ReceiptType.Merchant,
                        merchantReceiptText.Select(l => new PrintLine(l)), trim: true);
                    OnPrintReceipt?.Invoke(this, merchantReceipt);
                    receipts.Add(merchantReceipt);
                }
                result.Receipts = receipts;
                // Unlike the reprint path, the card name is passed along with the AID here; the
                // fallback to the card brand works the same way.
                result.CardType = transactionResult.AID != null ? CardTypeHelper.GetCardInfo(transactionResult.AID, transactionResult.CardName) : CardType.Unknown;
                if (result.CardType == CardType.Unknown)
                {
                    var cardBrand = transactionResult.CardBrand;
                    if (cardBrand != CardBrandIdentifier.NotAvailable)
                    {
                        result.CardType = ParseCardBrand(cardBrand);
                    }
                }

                // Setting completed releases the await below. The await has no timeout, so
                // ProcessTransaction stays waiting until some path calls OnCompleted.
                OnDisplayMessage?.Invoke(this, result.Message, null);
                completed.Set();
            };
            // Runs HandleDisconnect on the thread pool because it blocks while it waits for a
            // reconnect and for the operator.
            Action onDisconnect = () =>
            {
                WriteToLog("OnDisconnect");
                Task.Run(() =>
                {
                    Connected = false;
                    HandleDisconnect(_transaction);
                });
            };
            device.OnDisconnect += onDisconnect;
            // Reset right before Start, so the next transaction waits until the device reports
            // idle again after this one.
            _idleEvent.Reset();
            WriteToLog("WaitForIdle reset");
            transaction.Start();
            await completed.WaitOne().ConfigureAwait(false);
            // Detached once the transaction is complete, so later disconnects no longer start
            // recovery for it.
            device.OnDisconnect -= onDisconnect;
            transaction = null;
            WriteToLog($"Transaction Completed: Result: {result.Result}, Message: {result.Message}, CardType: {result.CardType}, ReceiptNumber: {result.ReceiptNumber}");
            return result;
        }

        /// <summary>
        /// Shows a Yes/No prompt and blocks the calling thread until one button is pressed. Each
        /// choice builds a short text receipt with the reference and amount, then completes the
        /// transaction through its OnCompleted callback with success true or false.
        /// </summary>
        private void AskTransactionResult(CTEPTransaction transaction)
        {
            var buttonPressed = new AutoResetEvent(false);
            OnDisplayMessage?.Invoke(this, ConfigRes.ManualApproveTransaction, null,
                new EFTButton(EFTButtonPosition.Right, ConfigRes.DlgYes,
                 _ =>
                 {
                     var ctepReceiptText = new List<string>
                     {
                         "EFT receipt",
                         $"Date: {DateTime.Now}",
                         "Reference: " + transaction.MerchantReference,
                         $"Amount units: {transaction.AmountValue}",
                         "Manually approved"
                     };
                     var ctepReceipt = new CTEPReceipts(null, ctepReceiptText, false);

                     transaction.OnCompleted.Invoke(new CTEPTransactionResult(true, transaction.MerchantReference, ctepReceipt, null, null, ConfigRes.ManuallyApproved));
                     transaction.OnProgress.Invoke(CTEPTerminalEvents.WaitingCommand);
                     WriteToLog($"OnTransactionCompleted(true): Manually approved");
                     buttonPressed.Set();
                 }, 0, true, false), new EFTButton(EFTButtonPosition.Left, ConfigRes.DlgNo,
                 _ =>
                 {
                     var ctepReceiptText = new List<string>
                     {
                         "EFT receipt",
                         $"Date: {DateTime.Now}",
                         "Reference: " + transaction.MerchantReference,
                         $"Amount units: {transaction.AmountValue}",
                         "Manually disapproved"
                     };
                     var ctepReceipt = new CTEPReceipts(null, ctepReceiptText, false);
                     transaction.OnCompleted.Invoke(new CTEPTransactionResult(false, transaction.MerchantReference, ctepReceipt, null, null, ConfigRes.ManuallyDisapproved));
                     transaction.OnProgress.Invoke(CTEPTerminalEvents.WaitingCommand);
                     WriteToLog($"OnTransactionCompleted(true): Manually disapproved");
                     buttonPressed.Set();
                 }, 60, false, true));

            buttonPressed.WaitOne();
        }

        /// <summary>
        /// Waits for the device to reconnect; if the operator cancels the wait, the outcome is left
        /// to AskTransactionResult. After reconnecting it waits 1000 ms and then asks the device
        /// for its last transaction result.
        /// </summary>
        private void HandleDisconnect(CTEPTransaction transaction)
        {
            var buttonPressed = new AutoResetEvent(false);
            var cancelButton = new EFTButton(EFTButtonPosition.Center, ConfigRes.DlgCancel, _ =>
            {
                buttonPressed.Set();
            }, 90);
            OnDisplayMessage?.Invoke(this, ConfigRes.TerminalDisconnectedWaiting, null, cancelButton);
            try
            {
                // The loop ends when DeviceConnected sets Connected again, which follows from the
                // Connect call made in DeviceOnDisconnect.
                while (!Connected)
                {
                    // Checks the cancel button every 130 ms. A press is turned into an exception
                    // so that the catch below hands the decision to the operator.
                    if (buttonPressed.WaitOne(130))
                        throw new Exception("Canceled wait");
                }
                Thread.Sleep(1000);
            }
            catch (Exception)
            {
                AskTransactionResult(transaction);
                return;
            }

            try
            {
                // .Result blocks this thread-pool thread, and a failed query surfaces as an
                // exception caught below.
                var lastTransaction = _device.GetLastTransactionResult().Result;
                // For this particular device error the query is repeated once after 5000 ms; a
                // null error text counts as no match.
                if (lastTransaction.CTEPError?.Contains("Rejected - Unexpected message") ?? false)
                {
                    Thread.Sleep(5000);
                    lastTransaction = _device.GetLastTransactionResult().Result;
                }

                // The recovered result counts only if it belongs to the transaction in flight,
                // matched by the text of its SaleSystemActionIdentifier (two identifier objects are
                // never the same object). Any other last transaction is reported as failed, so a
                // past payment is never credited to this sale.
                if (lastTransaction.SaleSystemActionIdentifier?.ToString() == _transaction.SaleSystemActionIdentifier?.ToString())
                {
                    transaction.OnCompleted.Invoke(lastTransaction);
                    transaction.OnProgress.Invoke(CTEPTerminalEvents.WaitingCommand);
                }
                else
                {
                    transaction.OnCompleted.Invoke(new CTEPTransactionResult(false, transaction.MerchantReference, new CTEPReceipts(null, new List<string>(), false), null, null, ConfigRes.TransactionFailed));
                    transaction.OnProgress.Invoke(CTEPTerminalEvents.WaitingCommand);
                }
            }
            catch (Exception)
            {
                // A failed query still completes the transaction as failed, with an empty receipt
                // and no message, so ProcessTransaction stops waiting.
                transaction.OnCompleted.Invoke(new CTEPTransactionResult(false, transaction.MerchantReference, new CTEPReceipts(null, new List<string>(), false), null, null, null));
                transaction.OnProgress.Invoke(CTEPTerminalEvents.WaitingCommand);
            }
        }

        /// <summary>
        /// Looks up text by "BANKSYS_" plus the enum name, so InsertCard becomes
        /// BANKSYS_InsertCard. ResourceManager.GetString returns null when no such key exists.
        /// </summary>
        private string Translate(CTEPTerminalEvents key)
        {
            return BanksysRes.ResourceManager.GetString("BANKSYS_" + key);
        }



        /// <summary>
        /// Maps the device's card brand to the host's card type, with several brands sharing one
        /// type. NotAvailable, the other brands listed with it and any value not listed all give
        /// Unknown.
        /// </summary>
        private CardType ParseCardBrand(CardBrandIdentifier cardBrand)
        {
            switch (cardBrand)
            {
                case CardBrandIdentifier.CarteBleueParticuliereDebit:
                case CardBrandIdentifier.CarteBleuePublic:
                    return CardType.MAESTRO;
                case CardBrandIdentifier.BancontactP1:
                    return CardType.BCMCMO;
                case CardBrandIdentifier.VPayFR:
                    return CardType.VPAY;
                case CardBrandIdentifier.VPayEmv:
                    return CardType.VISAELECTRON;
                case CardBrandIdentifier.MasterCardB:
                case CardBrandIdentifier.MasterCardF:
                    return CardType.MPP;
                case CardBrandIdentifier.VPayMe:
                    return CardType.VPAYTAXFORM;
                case CardBrandIdentifier.ExClusiv:
                    return CardType.EXCLUSIV;
                case CardBrandIdentifier.Clear:
                    return CardType.CLEAR;
                case CardBrandIdentifier.Sodexo:
                case CardBrandIdentifier.Ticket:
                case CardBrandIdentifier.Monizze:
                    return CardType.NIL;
                case CardBrandIdentifier.MasterCardFrenchBrand:
                    return CardType.MASTERCARD;
                case CardBrandIdentifier.MastercardD:
                    return CardType.MMD;
                case CardBrandIdentifier.BancontactP4:
                    return CardType.BCMCMOP4;
                case CardBrandIdentifier.VisaQuickWave:
                    return CardType.VISAQUICKWAVE;
                case CardBrandIdentifier.Edenred:
                    return CardType.EDENRED;
                case CardBrandIdentifier.VPayBe:
                    return CardType.VPAY;
                case CardBrandIdentifier.VPay:
                case CardBrandIdentifier.VPayPublic:
                    return CardType.VISA;
                case CardBrandIdentifier.Klimarekening:
                    return CardType.KLIMAREKENING;
                case CardBrandIdentifier.Bancontact:
                    return CardType.BANCONTACT;
                case CardBrandIdentifier.MasterCardDebit:
                case CardBrandIdentifier.MasterCardDebitPublic:
                case CardBrandIdentifier.MasterCardPrepaid:
                case CardBrandIdentifier.MasterCardPrepaidPublic:
                    return CardType.MASTERCARDDEBIT;
                case CardBrandIdentifier.NotAvailable:
                case CardBrandIdentifier.CbCbii:
                case CardBrandIdentifier.VisaElectronComfort:
                case CardBrandIdentifier.Moneo:
                case CardBrandIdentifier.VPayPrepaidFr:
                case CardBrandIdentifier.VPayFrPublic:
                    return CardType.Unknown;
                default:
                    return CardType.Unknown;
            }
        }
    }
}
