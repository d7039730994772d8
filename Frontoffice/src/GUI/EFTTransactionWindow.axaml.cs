/*
 * Runs one card terminal payment inside a dialog. Initialize stores the amount and the terminal,
 * then calls StartTransaction. StartTransaction resets the view, starts a background countdown
 * thread and hands TransactionResponse to the terminal as its callback. A terminal response, or
 * the countdown reaching zero, goes through TransactionResponse, which clears WaitingForResult and
 * then updates the view on the UI thread. A positive status closes the dialog after a short pause,
 * and any other status leaves Retry, Close and manual approval to the cashier.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using AvaloniaTools;
using IO_Drivers.Interfaces;
using IO_Tools;
using Material.Icons.Avalonia;
using CheckoutCore;
using System;
using Avalonia.Controls.Documents;
using System.Threading;
using Avalonia.Threading;
using Material.Icons;
using Platform;
using IO_Drivers.EFTTerminals;

namespace Frontoffice.GUI
{
    /// <summary>
    /// Shows a card terminal payment with a countdown. Closes with the response details on
    /// approval (by the terminal, or by hand with the approve text as its receipt), and with null
    /// when the payment is abandoned.
    /// </summary>
    public class EFTTransactionWindow : WindowHelper, IEFTTransactionWindow
    {
        private TextBlock TransactionAmount;
        private TextBlock TransactionStatus;
        private ProgressBar TimeoutBar;
        private TextBlock TimeoutText;
        private MaterialIcon Icon;
        private Button ManualApproveButton;
        private Button RetryButton;
        private Button CancelButton;
        private Button CloseButton;
        /// <summary>
        /// Kept from Initialize so that Retry sends the same amount to the terminal again.
        /// </summary>
        private double TerminalAmount;
        private IEFTTerminal TerminalConnection;
        /// <summary>
        /// Shared with the countdown thread: StartTransaction sets it, TransactionResponse clears
        /// it, and HandleTimeout stops counting once it is false.
        /// </summary>
        private bool WaitingForResult = true;
        /// <summary>
        /// Counts the attempts, so a countdown of an earlier attempt (still asleep when Retry
        /// starts the next) ends instead of counting on.
        /// </summary>
        private int Attempt;

        public EFTTransactionWindow()
        {
            AvaloniaXamlLoader.Load(this);

            TransactionAmount = FindElement<TextBlock>("TransactionAmount");
            TransactionStatus = FindElement<TextBlock>("TransactionStatus");
            Icon = FindElement<MaterialIcon>("Icon");
            ManualApproveButton = FindElement<Button>("ManualApprove");
            RetryButton = FindElement<Button>("Retry");
            CancelButton = FindElement<Button>("Cancel");
            CloseButton = FindElement<Button>("Close");
            TimeoutBar = FindElement<ProgressBar>("TimeoutBar");
            TimeoutText = FindElement<TextBlock>("TimeoutText");
        }

        /// <summary>
        /// Must run once before the dialog is used, because StartTransaction needs the terminal;
        /// the amount text replaces %1 in the resource string with the formatted amount.
        /// </summary>
        public void Initialize(double Amount, IEFTTerminal Terminal)
        {
            TerminalAmount = Amount;
            TerminalConnection = Terminal;

            TransactionAmount.Text = this.FindResource("EFTTransaction_Amount").ToString().Replace("%1", Currencies.Format(Amount));

            StartTransaction();
        }

        public void StartTransaction()
        {
            WaitingForResult = true;

            TransactionStatus.Text = this.FindResource("EFTTtransaction_StatusCode_Waiting").ToString();

            CancelButton.IsVisible = true;
            RetryButton.IsVisible = false;
            CloseButton.IsVisible = false;
            ManualApproveButton.IsVisible = false;
            TimeoutBar.Value = 0;
            TimeoutBar.Classes.Remove("Error");
            Icon.Kind = MaterialIconKind.CreditCardWireless;

            // The attempt number is taken before the thread starts, so each countdown compares its
            // own number with Attempt and stops once Retry has raised it.
            int CurrentAttempt = ++Attempt;
            new Thread(() => HandleTimeout(CurrentAttempt)).Start();
            TerminalConnection.Transaction(TerminalAmount, TransactionResponse, TransactionEvent);
        }

        private void TransactionResponse(EFTResponseDetails Details)
        {
            // Cleared before dispatching, so the countdown thread stops at its next check even
            // though the view updates later on the UI thread.
            WaitingForResult = false;

            Dispatcher.UIThread.InvokeAsync(() =>
            {
                TimeoutBar.Value = 100;

                // The resource key ends in the status code's enum name, so each status code needs
                // its own text resource.
                TransactionStatus.Text = this.FindResource("EFTTtransaction_StatusCode_" + Details.StatusCode.ToString()).ToString();

                // Any other status, including the countdown's TimeoutExpiration, keeps the dialog
                // open with the recovery buttons.
                if (Details.StatusCode != EFTStatusCode.PositiveMessage)
                {
                    Icon.Kind = MaterialIconKind.CloseCircle;
                    TimeoutBar.Classes.Add("Error");
                    CancelButton.IsVisible = false;
                    RetryButton.IsVisible = true;
                    CloseButton.IsVisible = true;
                    ManualApproveButton.IsVisible = true;

                    return;
                }

                Icon.Kind = MaterialIconKind.CheckboxMarkedCircle;
                TimeoutBar.Classes.Add("Success");

                SendResult(Details);
            });
        }

        private void TransactionEvent(EFTEventCode EventCode)
        {

        }

        private void HandleTimeout(int CountdownAttempt)
        {
            // Example: a timeout of 60 gives PerPercentage 0.6, and with 45 seconds left the bar
            // shows (60 - 45) / 0.6 = 25.
            int SecondsRemaining = TerminalConnection.Timeout();
            double PerPercentage = (TerminalConnection.Timeout() / 100d);

            while (SecondsRemaining > 0 && WaitingForResult && CountdownAttempt == Attempt)
            {
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    TimeoutBar.Value = (TerminalConnection.Timeout() - SecondsRemaining) / PerPercentage;
                    TimeoutText.Text = TimeSpan.FromSeconds(SecondsRemaining).ToString(@"mm\:ss");
                });

                SecondsRemaining--;

                Thread.Sleep(1000);
            }

            // Only the current attempt, still unanswered when its time runs out, reports a
            // timeout; an ended or older countdown returns without touching the view.
            if (WaitingForResult && CountdownAttempt == Attempt) TransactionResponse(new EFTResponseDetails { StatusCode = EFTStatusCode.TimeoutExpiration });
        }

        private void SendResult(EFTResponseDetails Details)
        {
            new Thread(() =>
            {
                // The pause keeps the success icon and the full bar visible before the dialog
                // closes with the details.
                Thread.Sleep(750);
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    Close(Details);
                });
            }).Start();
        }

        public void CancelCurrentTransaction(object Sender, RoutedEventArgs Args)
        {
            // The view does not change here; it changes only when a response comes back through
            // TransactionResponse or when the countdown expires.
            TerminalConnection.CancelCurrentTransaction();
        }

        public void RetryTransaction(object Sender, RoutedEventArgs Args)
        {
            StartTransaction();
        }

        public void CancelCompletePayment(object Sender, RoutedEventArgs Args)
        {
            // Null tells the caller that the payment was abandoned.
            Close(null);
        }

        public void ManualApprovePayment(object Sender, RoutedEventArgs Args)
        {
            // No terminal took part in this approval, so only the status and the approve text
            // (used as the receipt) are set.
            Close(new EFTResponseDetails { StatusCode = EFTStatusCode.PositiveMessage, Receipt = this.FindResource("EFTTransaction_ApproveText").ToString() });
        }
    }
}
