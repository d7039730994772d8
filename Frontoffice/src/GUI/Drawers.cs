/*
 * Lists drawers fetched from the API in a grid and opens a count dialog for the chosen one.
 * WindowInitialized sets up the on-screen keyboard and then calls LoadDrawers, which runs the
 * "fetchDrawers" request through an AwaitAPIWindow dialog, turns each returned drawer object into
 * a DrawersRecord with its totals, binds them to the grid and selects the first row. StartCount
 * works on the selected row: it shows an alert when the drawer has no totals, otherwise it opens
 * DrawersCountWindow and reloads the list when that dialog returns true.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using AvaloniaTools;
using Newtonsoft.Json.Linq;
using Platform.GUI;
using Platform.GUI.Messages;

namespace Frontoffice.GUI
{
    /// <summary>
    /// One grid row; the main drawer shows a localized default label instead of its id, and an
    /// empty last count shows a localized "never" label.
    /// </summary>
    public class DrawersRecord
    {
        // Drawer ID 
        public int drawer_drawerId { get; set; }
        // Drawer number
        public string drawer_number { get; set; }
        // Last count
        public string drawer_lastCount { get; set; }
        // Start amount
        public double drawer_startContents { get; set; }
        // Current amount
        public double drawer_currentContents { get; set; }
        // Array of totals for each currency
        public List<DrawersRecordTotals> drawer_totals { get; set; }
        
    }

    /// <summary>
    /// One expected amount inside a drawer, keyed by currency and payment method.
    /// </summary>
    public class DrawersRecordTotals
    {
        // Type (M - Movements, V - Vouchers, P - Payment Methods)
        public string total_type { get; set; }
        // Currency ID
        public int total_currencyId { get; set; }
        // Payment Method ID
        public int total_paymentMethodId { get; set; }
        // Article ID
        public int total_articleId { get; set; }
        // Amount Expected
        public double total_amountExpected { get; set; }
    }

    public class DrawersWindow : WindowHelper
    {

        /// <summary>
        /// Grid of drawers, looked up by name once the layout has been loaded.
        /// </summary>
        private DataGrid Drawers;

        // Constructor
        public DrawersWindow()
        {
            // The layout has to be loaded first, since the named grid only exists afterwards.
            this.InitializeComponent();

            // Get objects
            this.Drawers = this.FindElement<DataGrid>("Drawers");
        }

        // Load layout
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }


        // Close
        private void Close(object Sender, RoutedEventArgs Args)
        {
            // Calls the parameterless Window.Close overload, not this event handler, so there is
            // no recursion.
            this.Close();
        }

        // Start count
        private async void StartCount(object Sender, RoutedEventArgs Args)
        {
            // SelectedIndex is -1 when no row is chosen, so the button then does nothing.
            if (this.Drawers.SelectedIndex >= 0)
            {
                // The cast holds because LoadDrawers binds a List of DrawersRecord as the grid's
                // items.
                DrawersRecord Drawer = (DrawersRecord)this.Drawers.SelectedItem;

                // Make sure we have totals
                if (Drawer.drawer_totals.Count == 0)
                {
                    // The alert is not awaited, so the handler returns while the alert is still
                    // open.
                    WindowHelper.CreateWindow<Alert>().WithMessage((string)this.FindResource("Drawers_NotingToCountException"))
                    .ShowDialog(this);

                    // No count dialog is opened for a drawer with nothing to count.
                    return;
                }

                // Show count (for now assuming only cash count)
                if (await WindowHelper.CreateWindow<DrawersCountWindow>().ForDrawer(Drawer).ShowDialog<bool>(this))
                {
                    // Refresh data
                    this.LoadDrawers();
                }
            }
        }

        // Window ready
        private void WindowInitialized(object Sender, EventArgs Args)
        {
            // Setup on-screen keyboard if desired
            this.HandleOnScreenKeyboardInitialization(Sender, Args);

            // Load drawers
            this.LoadDrawers();
        }

        // Load drawers
        public async void LoadDrawers()
        {
            // Get drawers
            JToken Response = await WindowHelper.CreateWindow<AwaitAPIWindow>()
            .WithRequest("fetchDrawers")
            .WithRequestMessage(this.FindResource("Drawers_Loading").ToString())
            .WithExceptionMessage(this.FindResource("Drawers_Exception").ToString())
            .ShowDialog<JToken>(this);

            // Check for errors
            if (Response.Type == JTokenType.Integer && Response.ToObject<int>() == -1)
            {
                // An integer -1 response signals a failed request, so the window closes instead of
                // showing an empty grid.
                this.Close();

                // Stops before the response is walked as a list of drawer objects.
                return;
            }

            // Build custom datasource
            List<DrawersRecord> DataSource = new List<DrawersRecord>();

            // Create one records per drawer
            // Build structure
            foreach (JObject Drawer in Response)
            {
                // Create record
                DrawersRecord Record = new DrawersRecord
                {
                    drawer_drawerId = Parsers.ParseInt(Drawer["drawer_drawerId"]),
                    drawer_number = Drawer["drawer_mainDrawer"].ToString() == "Y" ? this.FindResource("Drawers_Default").ToString() : Drawer["drawer_drawerId"].ToString(),
                    drawer_lastCount = Drawer["drawer_lastCount"].ToString() == "" ? this.FindResource("Drawers_Never").ToString() : new Moment.Moment(Drawer["drawer_lastCount"].ToString(), "YYYY-MM-DD HH:mm:ss").ToString("LL HH:mm:ss"),
                    drawer_startContents = Parsers.ParseDouble(Drawer["drawer_startContents"]),
                    drawer_currentContents = Parsers.ParseDouble(Drawer["drawer_startContents"]) + Parsers.ParseDouble(Drawer["drawer_addedContents"]),
                    drawer_totals = new List<DrawersRecordTotals>()
                };

                // Create totals per currency/paymentMethod
                foreach (JObject Total in Drawer["drawer_totals"])
                {
                    // Each total is copied with its type, currency, payment method and expected
                    // amount.
                    Record.drawer_totals.Add(new DrawersRecordTotals
                    {
                        total_type = Total["total_type"].ToString(),
                        total_currencyId = Parsers.ParseInt(Total["total_currencyId"]),
                        total_paymentMethodId = Parsers.ParseInt(Total["total_paymentMethodId"]),
                        total_amountExpected = Parsers.ParseDouble(Total["total_amountExpected"])
                    });
                }
                // Current contents is start plus added contents, e.g. start 100 and added 25.5
                // give 125.5.
                DataSource.Add(Record);
            }

            // Add data to window
            this.Drawers.ItemsSource = DataSource;
            // Only a non-empty list has a first row to select.
            if(DataSource.Count > 0)
            {
                // Preselecting the first row lets StartCount work without the user clicking a row.
                this.Drawers.SelectedIndex = 0;
            }
        }
    }
}
