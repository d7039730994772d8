// Stands in for the EFT server host's SDK, the part a terminal plug-in implements and is driven
// through: the plug-in attribute, ITerminal and its callbacks, buttons, the bucket, the socket and
// host hand-ins. Only the members the CTEP plug-in and its host use.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace EFTServer
{
    public enum TerminalType { Terminal }

    [Flags]
    public enum TerminalSupport { StartTransaction = 1, Reprint = 2, Reconciliation = 4, FullReconciliation = 8 }

    /// <summary>Marks a plug-in class; Interface is the name the host keeps its settings and logs under.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class EFTTerminalAttribute : Attribute
    {
        public string Interface { get; }
        public TerminalType Type { get; }
        public TerminalSupport Support { get; }

        public EFTTerminalAttribute(string terminalInterface, TerminalType type, TerminalSupport support)
        {
            Interface = terminalInterface;
            Type = type;
            Support = support;
        }
    }

    public static class Helper
    {
        public static EFTTerminalAttribute GetTerminalAttribute(Type terminalType) => terminalType.GetCustomAttribute<EFTTerminalAttribute>();
    }

    public delegate void RecoveryDelegate(ITerminal terminal, TransactionResult result);
    public delegate void DisplayMessageDelegate(ITerminal terminal, string message, object image, params IButton[] buttons);
    public delegate void PrintReceiptDelegate(ITerminal terminal, EFTReceipt receipt);
    public delegate void LogLineDelegate(string line, Exception exception);
    public delegate void JournalPrinterDelegate(ITerminal terminal, IEnumerable<PrintLine> lines);
    public delegate void EJournalDelegate(ITerminal terminal, string entry);

    /// <summary>The host's sockets, handed to plug-ins that open their own connections.</summary>
    public interface ISocketCreator { }

    /// <summary>The host program itself, as a plug-in sees it.</summary>
    public interface ITerminalHost { }

    /// <summary>The till's receipt the payment belongs to.</summary>
    public interface IBucket
    {
        string ReceiptNumber { get; }
        int ShiftNumber { get; }
    }

    public interface ITerminal : IDisposable
    {
        string Id { get; set; }
        DisplayMessageDelegate OnDisplayMessage { set; }
        PrintReceiptDelegate OnPrintReceipt { set; }
        LogLineDelegate OnLogLine { set; }
        bool Connected { get; }
        Task<bool> Init(string id, ISocketCreator socketCreator, IConfiguration configuration, bool testEnvironment, ITerminalHost host);
        Task<bool> Connect(CancellationToken token);
        Task<bool> Disconnect();
        Task<TransactionResult> SendPayment(int amountInCents, IBucket bucket, CancellationToken token);
        Task<TransactionResult> SendRefund(int amountInCents, IBucket bucket, CancellationToken token);
        Task<TransactionResult> SendReprint(IBucket bucket, CancellationToken token);
        Task<ReconciliationReport> ReconciliationReport(IBucket bucket, CancellationToken token);
        Task<TransactionResult> SendReconciliation(IBucket bucket, CancellationToken token);
    }

    public interface IButton
    {
        string Text { get; }
        void Press();
    }

    public enum EFTButtonPosition { Left, Center, Right }

    /// <summary>A button the host shows with a message; pressing it runs the plug-in's action.</summary>
    public class EFTButton : IButton
    {
        readonly Action<IButton> OnPress;
        public EFTButtonPosition Position { get; }
        public string Text { get; }
        public int TimeoutSeconds { get; }
        public bool IsDefault { get; }
        public bool PressOnTimeout { get; }

        public EFTButton(EFTButtonPosition position, string text, Action<IButton> onPress, int timeoutSeconds, bool isDefault = false, bool pressOnTimeout = false)
        {
            Position = position;
            Text = text;
            OnPress = onPress;
            TimeoutSeconds = timeoutSeconds;
            IsDefault = isDefault;
            PressOnTimeout = pressOnTimeout;
        }

        public void Press() => OnPress?.Invoke(this);
    }

    /// <summary>An event a task can await; each Set releases one waiter (or the next one to wait).</summary>
    public class AsyncAutoResetEvent
    {
        readonly Queue<TaskCompletionSource<bool>> Waiters = new Queue<TaskCompletionSource<bool>>();
        bool Signaled;

        public AsyncAutoResetEvent(bool initialState) => Signaled = initialState;

        public Task WaitOne()
        {
            lock (Waiters)
            {
                if (Signaled)
                {
                    Signaled = false;
                    return Task.CompletedTask;
                }
                var waiter = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                Waiters.Enqueue(waiter);
                return waiter.Task;
            }
        }

        public void Set()
        {
            TaskCompletionSource<bool> waiter;
            lock (Waiters)
            {
                if (Waiters.Count == 0)
                {
                    Signaled = true;
                    return;
                }
                waiter = Waiters.Dequeue();
            }
            waiter.SetResult(true);
        }
    }
}
