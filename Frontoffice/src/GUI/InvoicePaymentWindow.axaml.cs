/*
 * Takes one payment on an unpaid invoice. Digits typed on the on-screen keypad or the keyboard
 * build CurrentInput, and UpdatePaymentAmount shows the parsed amount with either the amount still
 * owed or the amount to return. ContinuePayment checks the amount, runs a card terminal payment
 * when the chosen method has a terminal, and posts addInvoicePayment. The window then switches to
 * a finished state, where the visible CloseButton blocks further input, and opens the cash drawer.
 * It closes with true when paid, by button or when the drawer shuts, and with false on cancel.
 */
using AvaloniaTools;
using CheckoutCore;
using CheckoutCore.DAO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using NP.Utilities;
using System;
using Platform.GUI.Messages;
using Newtonsoft.Json.Linq;
using Platform;
using Platform.GUI;
using IO_Drivers.Interfaces;
using IO_Drivers.EFTTerminals;
using CheckoutCore.Hardware.Implementations;

namespace Frontoffice.GUI
{
    public class InvoicePaymentWindow : WindowHelper
    {
        private TextBox InvoiceNumber;
        private TextBox Customer;
        private TextBox UnpayedAmount;
        private ComboBox PaymentMethod;
        private TextBox PaymentAmount;
        private TextBox RemainingAmount;
        private TextBlock RemainingLabel;
        private TextBlock ReturnLabel;

        public Button AddPaymentButton;
        public Button CloseButton;

        /// <summary>
        /// Holds typed digits only; GetPaymentAmount parses them as an integer and passes that to
        /// Currencies.ParseCents.
        /// </summary>
        public string CurrentInput = "";

        /// <summary>
        /// Set by ForInvoice, which must run before any input is handled, because every amount
        /// update reads it.
        /// </summary>
        private UnpayedInvoiceRecord Invoice;
        
        public InvoicePaymentWindow()
        {
            AvaloniaXamlLoader.Load(this);

            InvoiceNumber = FindElement<TextBox>("InvoiceNumber");
            Customer = FindElement<TextBox>("Customer");
            UnpayedAmount = FindElement<TextBox>("UnpayedAmount");
            RemainingAmount = FindElement<TextBox>("RemainingAmount");
            PaymentMethod = FindElement<ComboBox>("PaymentMethod");
            PaymentAmount = FindElement<TextBox>("PaymentAmount");
            RemainingLabel = FindElement<TextBlock>("RemainingLabel");
            ReturnLabel = FindElement<TextBlock>("ReturnLabel");

            AddPaymentButton = FindElement<Button>("AddPaymentButton");
            CloseButton = FindElement<Button>("CloseButton");

            // If the methods fail to load, an alert is shown and the window still opens.
            LoadPaymentMethods();
        }

        public InvoicePaymentWindow ForInvoice(UnpayedInvoiceRecord UnpayedInvoice)
        {
            Invoice = UnpayedInvoice;

            InvoiceNumber.Text = UnpayedInvoice.invoice_invoiceNumber;
            Customer.Text = UnpayedInvoice.invoice_relation;
            UnpayedAmount.Text = Currencies.Format(UnpayedInvoice.invoice_amountUnpayed);

            UpdatePaymentAmount();

            return this;
        }

        public void LoadPaymentMethods()
        {
            try
            {
                PaymentMethod.ItemsSource = ComboBoxHelper.GenerateListFromResultset(PaymentMethods.FetchPaymentMethods(), "method_methodId", "method_description");
                PaymentMethod.SelectedIndex = 0;
            }
            catch (Exception Exception)
            {
                CreateWindow<Alert>()
                    .WithException(Exception)
                    .ShowDialog(this);
            }
        }

        public void AddTagToInput(object Sender, RoutedEventArgs Args)
        {
            // Each keypad button carries the text it adds in its Tag.
            AddTextToInput(((Button)Sender).Tag.ToString());
        }

        public void AddTextToInput(string Text)
        {
            // The same check guards every input handler, so the amount stays as it was posted.
            if (CloseButton.IsVisible) { return; }

            CurrentInput += Text;

            UpdatePaymentAmount();
        }

        public void BackspaceInput(object Sender, RoutedEventArgs Args)
        {
            if (CloseButton.IsVisible) { return; }

            if (CurrentInput.Length > 0)
            {
                CurrentInput = CurrentInput.Substring(0, CurrentInput.Length - 1);

                UpdatePaymentAmount();
            }
        }

        public void ClearInput(object Sender, RoutedEventArgs Args)
        {
            if (CloseButton.IsVisible) { return; }

            CurrentInput = "";

            UpdatePaymentAmount();
        }

        public async void EnterInput(object Sender, RoutedEventArgs Args)
        {
            if (CloseButton.IsVisible) { return; }

            // Enter takes the same path as the continue button.
            ContinuePayment(null, null);
        }

        public void UpdatePaymentAmount()
        {
            // Example: 40 unpaid and 50 entered gives 40 - 50 = -10, so the return label shows 10;
            // an exact payment gives 0, which also counts as a return.
            bool ReturnInsteadOfRemaining = Invoice.invoice_amountUnpayed - GetPaymentAmount() <= 0;

            PaymentAmount.Text = Currencies.Format(GetPaymentAmount());

            RemainingAmount.Text = Currencies.Format(CheckoutCore.Math.Abs(Invoice.invoice_amountUnpayed - GetPaymentAmount()));

            RemainingLabel.IsVisible = !ReturnInsteadOfRemaining;
            ReturnLabel.IsVisible = ReturnInsteadOfRemaining;
        }

        public double GetPaymentAmount()
        {
            return Currencies.ParseCents(CurrentInput.ParseInt());
        }

        public void HandleKeyPressEvent(object Sender, KeyEventArgs Args)
        {
            // Marked handled by default and reset in the default case, so keys the switch does not
            // cover keep their normal handling.
            Args.Handled = true;

            switch (Args.Key)
            {
                case Key.D0:
                case Key.NumPad0:
                    AddTextToInput("0");
                    break;

                case Key.D1:
                case Key.NumPad1:
                    AddTextToInput("1");
                    break;

                case Key.D2:
                case Key.NumPad2:
                    AddTextToInput("2");
                    break;

                case Key.D3:
                case Key.NumPad3:
                    AddTextToInput("3");
                    break;

                case Key.D4:
                case Key.NumPad4:
                    AddTextToInput("4");
                    break;

                case Key.D5:
                case Key.NumPad5:
                    AddTextToInput("5");
                    break;

                case Key.D6:
                case Key.NumPad6:
                    AddTextToInput("6");
                    break;

                case Key.D7:
                case Key.NumPad7:
                    AddTextToInput("7");
                    break;

                case Key.D8:
                case Key.NumPad8:
                    AddTextToInput("8");
                    break;

                case Key.D9:
                case Key.NumPad9:
                    AddTextToInput("9");
                    break;

                case Key.Enter:
                    EnterInput(null, null);
                    break;

                case Key.Back:
                    BackspaceInput(null, null);
                    break;

                // Escape and Delete both clear the whole input.
                case Key.Escape:
                case Key.Delete:
                    ClearInput(null, null);
                    break;

                default:
                    Args.Handled = false;
                    break;
            }
        }

        public async void ContinuePayment(object Sender, RoutedEventArgs Args)
        {
            // The amount is read once, so the amount that is checked is also the amount sent to
            // the terminal and the API.
            double Payment = GetPaymentAmount();
            double Rounding = Currencies.Rounding(Invoice.invoice_amountUnpayed);

            // A zero amount, including empty input, is refused with the general payment message.
            if (Payment == 0)
            {
                CreateWindow<Alert>()
                    .WithMessage(this.FindResource("InvoicePayment_Exception").ToString())
                    .ShowDialog(this);

                return;
            }

            int MethodId = ComboBoxHelper.GetSelectedItem(PaymentMethod).ParseInt();
            PaymentMethodsDAO Method = PaymentMethods.FetchMethod(MethodId);

            // Methods marked "Y" for rounding accept only amounts that are already rounded in the
            // method's currency.
            if (Method.method_roundingApply == "Y" && Payment != Currencies.Rounding(Payment, Method.method_currencyId))
            {
                CreateWindow<Alert>()
                    .WithMessage(this.FindResource("InputRule_ExceptionPaymentAmountRounding").ToString())
                    .ShowDialog(this);

                return;
            }

            // With no terminal for the method, the payment is posted directly; a null terminal
            // response means the cashier abandoned the payment, so nothing is posted.
            IEFTTerminal Terminal = await Hardware.FetchEFTTerminal(MethodId, false, this);

            EFTResponseDetails? TerminalResponse = null;

            if (Terminal != null)
            {
                TerminalResponse = await MainWindow.CreateEFTTransactionWindow(Payment, Terminal)
                    .ShowDialog<EFTResponseDetails?>(this);

                if (TerminalResponse == null)
                {
                    return;
                }
            }

            // The card receipt and the card brand are sent as null when no terminal took part.
            JToken Response = await CreateWindow<AwaitAPIWindow>()
                .WithRequest("addInvoicePayment", new APIParameters { Invoice.invoice_invoiceNumber, MethodId, Payment, Receipts.CurrentAccount.account_accountId, TerminalResponse?.Receipt, TerminalResponse?.CardBrandName })
                .WithRequestMessage(this.FindResource("InvoicePayment_Loading").ToString())
                .WithExceptionMessage(this.FindResource("InvoicePayment_Exception").ToString())
                .ShowDialog<JToken>(this);

            // Request Cancelled
            if (Response.Type == JTokenType.Integer && Response.ToObject<int>() == -1)
            {
                return;
            }

            // From this point the payment is recorded, so closing is the only action left.
            AddPaymentButton.IsVisible = false;
            CloseButton.IsVisible = true;
            PaymentMethod.IsEnabled = false;

            ICashDrawer Drawer = await Hardware.FetchCashDrawer(this);

            if (Drawer != null)
            {
                // Subscribed before the drawer opens, so a quick close is not missed; CloseWindow
                // removes the handler again.
                CashDrawers.DrawerClosed += AutoCloseWindow;
                Drawer.OpenDrawer(true);

                // A printer's drawer kicks with the printer's next write, as on the main screen.
                if (Drawer is IReceiptPrinter Printer)
                {
                    Printer.Write();
                }
            }
        }

        private void AutoCloseWindow(object Sender, DrawerEventArgs Args)
        {
            // The drawer reports from its driver's thread; the window closes on the UI thread.
            Avalonia.Threading.Dispatcher.UIThread.Post(() => CloseWindow(true));
        }

        public void CancelPayment(object Sender, RoutedEventArgs Args)
        {
            CloseWindow(false);
        }

        public void CloseSuccessfullPayment(object Sender, RoutedEventArgs Args)
        {
            CloseWindow(true);
        }

        public void CloseWindow(bool Result)
        {
            // Unsubscribing on every close stops later drawer closes from reaching this window
            // once it is gone.
            CashDrawers.DrawerClosed -= AutoCloseWindow;
            Close(Result);
        }
    }
}
