/*
 * Shows the backend's unpaid invoices in a grid and lets the user start a payment for one of them.
 * On initialization, and again after each successful payment, LoadUnpayedInvoices sends the
 * "fetchUnpayedInvoices" request through an AwaitAPIWindow dialog and turns each returned JSON
 * object into an UnpayedInvoiceRecord row. StartPayment opens InvoicePaymentWindow for the
 * selected row and reloads only when that dialog returns true.
 */
using AvaloniaTools;
using Avalonia.Controls;
using System;
using System.Collections.Generic;
using Platform.GUI;
using Avalonia.Markup.Xaml;
using Newtonsoft.Json.Linq;
using Moment;
using Avalonia.Interactivity;

namespace Frontoffice.GUI
{
    /// <summary>
    /// Represent a snippet of data to display for a unpayed invoices
    /// </summary>
    public class UnpayedInvoiceRecord
    {
        /// <summary>
        /// Holds display-ready values: the date, relation and address strings are formatted in
        /// LoadUnpayedInvoices before they reach the grid.
        /// </summary>
        public string invoice_invoiceNumber { get; set; }
        public string invoice_date { get; set; }
        public string invoice_relation { get; set; }
        public string invoice_address { get; set; }
        public double invoice_amount { get; set; }
        public double invoice_amountUnpayed { get; set; }
    }

    /// <summary>
    /// Displays all known unpayed invoices within the backend. 
    /// </summary>
    public class UnpayedInvoicesWindow : WindowHelper
    {

        private DataGrid UnpayedInvoices;

        public UnpayedInvoicesWindow()
        {
            AvaloniaXamlLoader.Load(this);
            UnpayedInvoices = FindElement<DataGrid>("UnpayedInvoices");
        }

        private void Close(object Sender , RoutedEventArgs Args)
        {
            Close();
        }

        /// <summary>
        /// SelectedIndex is -1 when no row is selected, so the button does nothing without a
        /// selection.
        /// </summary>
        private async void StartPayment(object Sender, RoutedEventArgs Args)
        {
            var index = UnpayedInvoices.SelectedIndex;
            if (index >= 0)
            {
                if(await WindowHelper.CreateWindow<InvoicePaymentWindow>().ForInvoice((UnpayedInvoiceRecord) UnpayedInvoices.SelectedItem).ShowDialog<bool>(this))
                {
                    LoadUnpayedInvoices();
                }
            }
        }

        private void WindowInitialized(object Sender , EventArgs Args)
        {
            HandleOnScreenKeyboardInitialization(Sender, Args);
            LoadUnpayedInvoices();
        }

        /// <summary>
        /// An integer result of -1 from the await dialog is the failure signal. In that case the
        /// window closes instead of showing an empty grid.
        /// </summary>
        public async void LoadUnpayedInvoices()
        {
            JToken Return = await WindowHelper.CreateWindow<AwaitAPIWindow>()
                .WithRequest("fetchUnpayedInvoices")
                .WithRequestMessage(this.FindResource("UnpayedInvoices_Loading")!.ToString())
                .WithExceptionMessage(this.FindResource("UnpayedInvoices_Exception")!.ToString())
                .ShowDialog<JToken>(this);
            if (Return.Type == JTokenType.Integer && Return.ToObject<int>() == -1)
            {
                Close();
                return;
            }
            List<UnpayedInvoiceRecord> Records = new List<UnpayedInvoiceRecord>();
            // Each element of the response must be a JSON object; otherwise this cast throws.
            foreach (JObject Record in Return)
            {
                // The relation is the company name when that is non-empty. Otherwise it is first
                // name, optional insertion and last name, so "Jan", "van", "Dijk" gives "Jan van
                // Dijk", and an empty insertion gives "Jan Dijk". The date is read in "YYYY-MM-DD
                // HH:mm:ss" form and shown in the "LL" long-date format.
                Records.Add(new UnpayedInvoiceRecord()
                {
                    invoice_invoiceNumber = Record["order_invoiceNumber"].ToString(),
                    invoice_date = new Moment.Moment(Record["order_invoiceDate"].ToString(), "YYYY-MM-DD HH:mm:ss").ToString("LL"),
                    invoice_relation = Record["order_invoiceCompanyname"].ToString() != "" ? Record["order_invoiceCompanyname"].ToString() : Record["order_invoiceFirstname"]?.ToString() + " " + (Record["order_invoiceInsertion"].ToString() != "" ? Record["order_invoiceInsertion"]?.ToString() + " " : "") + Record["order_invoiceLastname"]?.ToString(),
                    invoice_address = Record["order_invoiceStreet"]?.ToString() + " " + Record["order_invoiceHousenumber"]?.ToString() + ", " + Record["order_invoiceCity"]?.ToString(),
                    invoice_amount = Record["order_invoiceAmount"].ParseDouble(),
                    invoice_amountUnpayed = Record["order_invoiceAmountPending"].ParseDouble()
                });
            }
            // A new list is assigned on every load, so after a payment the grid shows the freshly
            // fetched rows.
            UnpayedInvoices.ItemsSource = Records;
        }
        
    }
}
