/*
 * Shows a past receipt in detail: its lines, number, date and time, device, account, price level,
 * conditions group, invoice and VAT markers, and the relation's invoice address. The constructor
 * loads the controls and sets the receipt columns from the main configuration. ForReceipt then
 * fills everything from one order record and, at the end, passes the order to the base
 * ReceiptWindow.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CheckoutCore.DAO;
using Frontoffice.GUI.Theme;
using Material.Icons;
using Material.Icons.Avalonia;
using Moment;

namespace Frontoffice.GUI
{
    /// <summary>
    /// Detailed view of a receipt
    /// </summary>
    public partial class ReceiptDetailsWindow : ReceiptWindow
    {
        private ThemeReceipt ReceiptLines;
        private TextBlock ReceiptNumber;
        private TextBlock DateTime;
        private TextBlock Device;
        private TextBlock Account;
        private Border HasInvoice;
        private TextBlock Pricelevel;
        private TextBlock ConditionsGroup;
        private Border IsIntracommunautair;
        private TextBlock RelationDetails;

        /// <summary>
        /// Create the window
        /// </summary>
        public ReceiptDetailsWindow()
        {
            InitializeComponent();
            InitializeButtons();

            ReceiptLines = FindElement<ThemeReceipt>("ReceiptLines");
            // The receipt columns are taken from the main window's configuration.
            ReceiptLines.UpdateReceiptColumns(MainWindow.Configuration.config_interfaceReceiptColumns.ToArray());

            ReceiptNumber = FindElement<TextBlock>("ReceiptNumber");
            DateTime = FindElement<TextBlock>("DateTime");
            Device = FindElement<TextBlock>("Device");
            Account = FindElement<TextBlock>("Account");
            HasInvoice = FindElement<Border>("HasInvoice");
            Pricelevel = FindElement<TextBlock>("Pricelevel");
            ConditionsGroup = FindElement<TextBlock>("ConditionsGroup");
            IsIntracommunautair = FindElement<Border>("IsIntracommunautair");
            RelationDetails = FindElement<TextBlock>("RelationDetails");
        }

        /// <summary>
        /// Set the active receipt
        /// </summary>
        /// <param name="Receipt"></param>
        /// <returns></returns>
        public ReceiptDetailsWindow ForReceipt(OrdersDAO Receipt)
        {
            ReceiptLines.SetActiveReceipt(Receipt);
            ReceiptNumber.Text = Receipt.order_receiptNumber;
            // The stored timestamp is parsed with the pattern YYYY-MM-DD HH:mm:ss and shown as a
            // long date followed by the time.
            DateTime.Text = new Moment.Moment(Receipt.order_timestamp, "YYYY-MM-DD HH:mm:ss").ToString("LL HH:mm:ss");
            Device.Text = Receipt.order_deviceDescription;
            Account.Text = Receipt.order_account;
            // The invoice badge is shown whenever an invoice number is present.
            HasInvoice.IsVisible = Receipt.order_invoiceNumber != null;
            Pricelevel.Text = this.FindResource("ReceiptDetails_PricelevelValue")?.ToString() + " " + Receipt.order_pricelevel;
            // A conditions group id of 0 or below shows a dash.
            ConditionsGroup.Text = (Receipt.order_conditionsGroupId > 0) ? Receipt.order_conditionsGroup : "-";
            // This marker appears only for the VAT type "NONE".
            IsIntracommunautair.IsVisible = (Receipt.order_vatType == "NONE");

            // Relation
            if (Receipt.order_relationType == "RELATION" || Receipt.order_relationType == "DEFINED")
            {
                // Address lines are added one at a time, each only when its field is not null, and
                // each ends with a newline.
                RelationDetails.Text = "";

                if (Receipt.order_invoiceCompanyname != null)
                {
                    RelationDetails.Text += Receipt.order_invoiceCompanyname + "\n";
                }

                if (Receipt.order_invoicePerson != null)
                {
                    RelationDetails.Text += Receipt.order_invoicePerson + "\n";
                }

                if (Receipt.order_invoiceStreet != null)
                {
                    RelationDetails.Text += Receipt.order_invoiceStreet + " " + Receipt.order_invoiceHousenumber + "\n";
                }
                
                if (Receipt.order_invoiceZipcode != null || Receipt.order_invoiceCity != null)
                {
                    // Zipcode and city share one line; Trim removes the space left when one of
                    // them is null.
                    RelationDetails.Text += (Receipt.order_invoiceZipcode + " " + Receipt.order_invoiceCity).Trim() + "\n";
                }

                if (Receipt.order_invoiceVat != null)
                {
                    RelationDetails.Text += this.FindResource("ReceiptDetails_VATNumber")?.ToString() + ": " + Receipt.order_invoiceVat + "\n";
                }

            } else
            {
                // Any other relation type shows a dash.
                RelationDetails.Text = "-";
            }

            // The base class receives the receipt only after all fields here are filled.
            base.ForReceipt(Receipt);
            return this;
        }

        /// <summary>
        /// Close the window
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="E"></param>
        private void Close(object Sender, RoutedEventArgs E)
        {
            // This is an event handler, so a button can close the window.
            Close();
        }
    }
}
