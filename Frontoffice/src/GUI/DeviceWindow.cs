/*
 * Shows a dialog for creating or editing one hardware device record. The constructor binds the
 * XAML controls, fills the driver, weight unit and payment method lists, and prepares the port
 * controls for the preselected connection type. Callers chain AllDevices to pass in the other
 * configured devices, and may chain EditDevice to load an existing record into every control and
 * show the Delete button. Changing the device type reloads the drivers, changing the connection
 * type refreshes the matching port list, and changing the driver rebuilds the driver-specific
 * fields. Save copies every control into the shared DeviceObject, checks required values and port
 * clashes against the list from AllDevices, and closes with the object; Delete closes with it
 * flagged as deleted, and Cancel closes with null.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using AvaloniaTools;
using CheckoutCore;
using CheckoutCore.Hardware;
using Database;
using IO_Drivers;
using IO_Drivers.Interfaces;
using IO_Tools;
using IO_Tools.ConnectionTypes;
using NP.Utilities;
using Platform;
using Platform.GUI.Messages;

namespace Frontoffice.GUI
{
    public class DeviceWindow : WindowHelper
    {
        /// <summary>
        /// The other configured devices, set by AllDevices. Save loops over this list when sharing
        /// is on and for RS232, USB and CTEP connections, so it must be set before Save reaches
        /// those checks.
        /// </summary>
        private List<HardwareDeviceObject> AllDevicesList;
        /// <summary>
        /// The record this dialog edits. It starts as a fresh object, EditDevice replaces it with
        /// the caller's instance, and Save writes every control back into it field by field.
        /// </summary>
        private HardwareDeviceObject DeviceObject = new HardwareDeviceObject();
        private ComboBox DeviceType;
        private ComboBox Driver;
        private TextBox Description;
        private ComboBox ConnectionType;
        private CheckBox ScannerFunctionsArticles;
        private CheckBox ScannerFunctionsCustomerIdentify;
        private CheckBox ScannerFunctionsAccountIdentify;
        private CheckBox ReceiptFunctionsReceipt;
        private CheckBox ReceiptFunctionsReport;
        private CheckBox ReceiptFunctionsCashDrawer;
        private CheckBox DocumentFunctionsInvoice;
        private CheckBox DocumentFunctionsReport;
        private ComboBox PaymentMethodId;
        private ComboBox WeightUnitId;
        private CheckBox WeightUnitLinked;
        /// <summary>
        /// Items are tagged "Y" or "N". EditDevice selects the tag from the record's Share flag,
        /// and Save sets Share only when the selected tag equals "Y".
        /// </summary>
        private ComboBox ShareConnection;
        private TextBox ShareConnection_Port;
        /// <summary>
        /// The PortDetails_ controls hold the settings for every connection type at once. Each
        /// Initialize method refills and resets only the group for its own type.
        /// </summary>
        private ComboBox PortDetails_RS232Port;
        private ComboBox PortDetails_RS232Baudrate;
        private ComboBox PortDetails_RS232Databits;
        private ComboBox PortDetails_RS232Stopbits;
        private ComboBox PortDetails_RS232Parity;
        private ComboBox PortDetails_USBDevice;
        private TextBox PortDetails_TCPHostname;
        private TextBox PortDetails_TCPPort;
        private ComboBox PortDetails_PrintingPrinter;
        private ComboBox PortDetails_CTEPConnectionType;
        private ComboBox PortDetails_CTEPRS232Port;
        private TextBox PortDetails_CTEPTCPPort;

        /// <summary>
        /// Resolves this machine's own host name and returns, as text, the first IPv4 address that
        /// is not loopback. It returns "Unknown" when no address qualifies. The lookup runs again
        /// on every read.
        /// </summary>
        private String HostIPAddress
        {
            get
            {
                foreach (IPAddress HostIP in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (HostIP.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(HostIP))
                    {
                        return HostIP.ToString();
                    }
                }

                return "Unknown";
            }
        }
        
        public DeviceWindow ()
        {
            // The XAML has to be loaded first, because every FindElement call below looks up a
            // control by the element name declared in it.
            AvaloniaXamlLoader.Load(this);
            
            DeviceType            = FindElement<ComboBox>("DeviceType");
            Driver                = FindElement<ComboBox>("Driver");
            Description           = FindElement<TextBox>("Description");
            ConnectionType        = FindElement<ComboBox>("ConnectionType");
            ScannerFunctionsArticles         = FindElement<CheckBox>("ScannerFunctionsArticles");
            ScannerFunctionsCustomerIdentify = FindElement<CheckBox>("ScannerFunctionsCustomerIdentify");
            ScannerFunctionsAccountIdentify  = FindElement<CheckBox>("ScannerFunctionsAccountIdentify");
            ReceiptFunctionsReceipt      = FindElement<CheckBox>("ReceiptFunctionsReceipt");
            ReceiptFunctionsReport       = FindElement<CheckBox>("ReceiptFunctionsReport");
            ReceiptFunctionsCashDrawer   = FindElement<CheckBox>("ReceiptFunctionsCashDrawer");
            DocumentFunctionsInvoice = FindElement<CheckBox>("DocumentFunctionsInvoice");
            DocumentFunctionsReport  = FindElement<CheckBox>("DocumentFunctionsReport");
            WeightUnitId      = FindElement<ComboBox>("WeightUnitId");
            WeightUnitLinked  = FindElement<CheckBox>("WeightUnitLinked");
            PaymentMethodId   = FindElement<ComboBox>("PaymentMethodId");
            ShareConnection      = FindElement<ComboBox>("ShareConnection");
            ShareConnection_Port = FindElement<TextBox>("ShareConnection_Port");
            PortDetails_RS232Port    = FindElement<ComboBox>("PortDetails_RS232Port");
            PortDetails_RS232Baudrate= FindElement<ComboBox>("PortDetails_RS232Baudrate");
            PortDetails_RS232Databits= FindElement<ComboBox>("PortDetails_RS232Databits");
            PortDetails_RS232Stopbits= FindElement<ComboBox>("PortDetails_RS232Stopbits");
            PortDetails_RS232Parity  = FindElement<ComboBox>("PortDetails_RS232Parity");
            PortDetails_USBDevice    = FindElement<ComboBox>("PortDetails_USBDevice");
            PortDetails_PrintingPrinter = FindElement<ComboBox>("PortDetails_PrintingPrinter");
            PortDetails_TCPHostname   = FindElement<TextBox>("PortDetails_TCPHostname");
            PortDetails_TCPPort       = FindElement<TextBox>("PortDetails_TCPPort");
            PortDetails_CTEPConnectionType = FindElement<ComboBox>("PortDetails_CTEPConnectionType");
            PortDetails_CTEPRS232Port      = FindElement<ComboBox>("PortDetails_CTEPRS232Port");
            PortDetails_CTEPTCPPort        = FindElement<TextBox>("PortDetails_CTEPTCPPort");
            
            // The handlers are attached before the initial loading calls. Selection changes made
            // by those calls, such as LoadDrivers setting the driver index, can therefore already
            // run the handlers.
            DeviceType.SelectionChanged += DeviceTypeChanged;
            ConnectionType.SelectionChanged += ConnectionTypeChanged;
            Driver.SelectionChanged += DriverChanged;

            // ToggleConnectionType dereferences the Tag of the selected connection item, so the
            // XAML must give ConnectionType a selected ComboBoxItem by the time this runs.
            // LoadDrivers has the same need for DeviceType.
            ToggleConnectionType();
            LoadDrivers();
            LoadWeightUnits();
            LoadPaymentMethods();
            // Fills the description with the label of the first driver, so a new device starts
            // with that label as its description.
            UpdateDeviceDescription();
        }
        
        /// <summary>
        /// Keeps a reference to the caller's list and returns this, so the call can be chained
        /// after window creation and before EditDevice.
        /// </summary>
        public DeviceWindow AllDevices(List<HardwareDeviceObject> AllDevices)
        {
            AllDevicesList = AllDevices;
            return this;
        }

        /// <summary>
        /// Keeps the caller's object itself, not a copy. Save writes the control values into this
        /// same instance before validating, so the caller's object already holds the edited values
        /// even while a failed check keeps the dialog open.
        /// </summary>
        public DeviceWindow EditDevice(HardwareDeviceObject Device)
        {
            DeviceObject = Device;
            
            // DeviceType is selected first because its change handler reloads the driver list, and
            // Driver can only be selected from the reloaded list. Selecting Driver runs
            // DriverChanged, which overwrites Description and rebuilds empty driver fields, so
            // both are restored at the end of this method.
            ComboBoxHelper.SelectByTag(DeviceType, DeviceObject.DeviceType);
            ComboBoxHelper.SelectByItem(Driver, DeviceObject.Driver);
            // Selecting the connection type can run ToggleConnectionType, which resets the port
            // lists to defaults. The switch below refills the list and then selects the stored
            // values over those defaults.
            ComboBoxHelper.SelectByTag(ConnectionType, DeviceObject.ConnectionType);
            ComboBoxHelper.SelectByItem(WeightUnitId, DeviceObject.WeightUnitId);
            ComboBoxHelper.SelectByItem(PaymentMethodId, DeviceObject.PaymentMethodId);
            ComboBoxHelper.SelectByTag(ShareConnection, DeviceObject.Share ? "Y" : "N");
            // A SharePort of 0 is shown as an empty box. Save treats a port of 0 as missing when
            // sharing is on.
            ShareConnection_Port.Text = Device.SharePort is 0 ? "" : Device.SharePort.ToString();

            WeightUnitLinked.IsChecked = DeviceObject.WeightUnitLinked;
            
            ScannerFunctionsArticles.IsChecked         = DeviceObject.ScannerFunctionsArticles;
            ScannerFunctionsCustomerIdentify.IsChecked = DeviceObject.ScannerFunctionsCustomerIdentify;
            ScannerFunctionsAccountIdentify.IsChecked  = DeviceObject.ScannerFunctionsAccountIdentify;
            ReceiptFunctionsReceipt.IsChecked = DeviceObject.ReceiptFunctionsReceipt;
            ReceiptFunctionsReport.IsChecked = DeviceObject.ReceiptFunctionsReport;
            ReceiptFunctionsCashDrawer.IsChecked = DeviceObject.ReceiptFunctionsCashDrawer;
            DocumentFunctionsInvoice.IsChecked = DeviceObject.DocumentFunctionsInvoice;
            DocumentFunctionsReport.IsChecked = DeviceObject.DocumentFunctionsReport;

            // For list-based connection types, the device list is refreshed before the stored port
            // or device is selected, so the selection is matched against what is detected now. TCP
            // has no list and only fills its text boxes.
            switch (DeviceObject.ConnectionType)
            {
                case "RS232":
                    InitializeRS232Configuration();
                    ComboBoxHelper.SelectByItem(PortDetails_RS232Port, DeviceObject.RS232Port);
                    ComboBoxHelper.SelectByTag(PortDetails_RS232Baudrate, DeviceObject.RS232Baudrate);
                    ComboBoxHelper.SelectByTag(PortDetails_RS232Databits, DeviceObject.RS232Databits);
                    ComboBoxHelper.SelectByTag(PortDetails_RS232Stopbits, DeviceObject.RS232Stopbits);
                    ComboBoxHelper.SelectByTag(PortDetails_RS232Parity, DeviceObject.RS232Parity);
                    break;
                
                case "USB":
                    InitializeUSBConfiguration();
                    ComboBoxHelper.SelectByItem(PortDetails_USBDevice, DeviceObject.USBDevice);
                    break;
                
                case "TCP":
                    PortDetails_TCPHostname.Text = DeviceObject.TCPHostname;
                    // Unlike SharePort, a TCP port of 0 is shown as the text "0", not as an empty
                    // box.
                    PortDetails_TCPPort.Text = DeviceObject.TCPPort.ToString();
                    break;
                
                case "Printing":
                    InitializePrintingConfiguration();
                    ComboBoxHelper.SelectByItem(PortDetails_PrintingPrinter, DeviceObject.PrintingPrinter);
                    break;
                
                case "CTEP":
                    InitializeCTEPConfiguration();
                    ComboBoxHelper.SelectByTag(PortDetails_CTEPConnectionType, DeviceObject.CTEPConnectionType);
                    ComboBoxHelper.SelectByItem(PortDetails_CTEPRS232Port, DeviceObject.CTEPRS232Port);
                    // Overwrites the default port text "9000" that InitializeCTEPConfiguration has
                    // just written.
                    PortDetails_CTEPTCPPort.Text = DeviceObject.CTEPTCPPort.ToString();
                    break;
            }

            // Passes the stored record so its saved AdditionalFields values reappear in the
            // rebuilt controls. This has to come after the Driver selection above, because
            // DriverChanged rebuilds the fields from an empty object.
            LoadDriverFields(DeviceObject);
            Description.Text = DeviceObject.Description ?? "";
            // The Delete button is made visible only here, so only existing devices can be
            // deleted.
            FindElement<Button>("Delete").IsVisible = true;

            return this;
        }

        public void DeviceTypeChanged(Object Sender, SelectionChangedEventArgs EventArgs)
        {
            LoadDrivers();
            UpdateDeviceDescription();
        }
        
        /// <summary>
        /// Asks the driver registry for the drivers matching the Tag of the selected device type.
        /// When none are found, the list is replaced by a placeholder list built from the "Empty"
        /// resource. The first entry is then selected in either case.
        /// </summary>
        private void LoadDrivers()
        {
            Driver.ItemsSource = IO_Drivers.Driver.GetDrivers(((ComboBoxItem) DeviceType.SelectedItem)!.Tag!.ToString());

            if (Driver.ItemCount == 0)
            {
                Driver.ItemsSource = ComboBoxHelper.EmptyList((String) this.FindResource("Empty")!);
            }
            Driver.SelectedIndex = 0;
        }

        /// <summary>
        /// Builds the items from the payment method result set using the method_methodId and
        /// method_description columns. Save parses the selected item back into an integer id. Any
        /// failure shows an alert with the exception and leaves the list as it was.
        /// </summary>
        public void LoadPaymentMethods()
        {
            try
            {
                PaymentMethodId.ItemsSource = ComboBoxHelper.GenerateListFromResultset(PaymentMethods.FetchPaymentMethods(), "method_methodId", "method_description");
                PaymentMethodId.SelectedIndex = 0;
            }
            catch (Exception e)
            {
                WindowHelper.CreateWindow<Alert>()
                .WithException(e)
                .ShowDialog(this);
            }
        }
        
        /// <summary>
        /// Works the same way as LoadPaymentMethods, but for weight units, using the unit_unitId
        /// and unit_description columns.
        /// </summary>
        public void LoadWeightUnits()
        {
            try
            {
                WeightUnitId.ItemsSource = ComboBoxHelper.GenerateListFromResultset(ArticleUnits.FetchWeightUnits(), "unit_unitId", "unit_description");
                WeightUnitId.SelectedIndex = 0;
            }
            catch (Exception e)
            {
                WindowHelper.CreateWindow<Alert>()
                    .WithException(e)
                    .ShowDialog(this);
            }
        }

        public void ConnectionTypeChanged(Object Sender, SelectionChangedEventArgs EventArgs)
        {
            ToggleConnectionType();
        }
        
        /// <summary>
        /// The "RS232", "USB", "Printing" and "CTEP" tags each reload their own device list and
        /// reset that group to its defaults, discarding the earlier selection. "TCP" and any other
        /// tag change nothing, so the TCP boxes keep their text.
        /// </summary>
        private void ToggleConnectionType()
        {
            switch (((ComboBoxItem)ConnectionType.SelectedItem)!.Tag as string)
            {
                case "RS232":
                    InitializeRS232Configuration();
                    break;
                case "USB":
                    InitializeUSBConfiguration();
                    break;
                case "Printing":
                    InitializePrintingConfiguration();
                    break;
                case "CTEP":
                    InitializeCTEPConfiguration();
                    break;
            }
        }

        /// <summary>
        /// The driver fields are rebuilt from an empty device object, so values entered for the
        /// previous driver are dropped. The description is also replaced with the new driver's
        /// label, overwriting any edited text.
        /// </summary>
        public void DriverChanged(Object Sender, SelectionChangedEventArgs EventArgs)
        {
            UpdateDeviceDescription();
            LoadDriverFields(new HardwareDeviceObject());
        }

        /// <summary>
        /// A null selection clears the description. A selected item that is not a DriverDetails
        /// makes the cast throw, and the catch then leaves the text unchanged.
        /// </summary>
        private void UpdateDeviceDescription()
        {
            try
            {
                DriverDetails? DriverDetails = (DriverDetails) Driver.SelectedItem;
                Description.Text = DriverDetails != null ? DriverDetails.Label : "";
            }
            catch (Exception)
            {
                // ignored
            }
        }
        
        /// <summary>
        /// The parameter hides the DeviceObject field, so values come from the record passed in:
        /// the stored device from EditDevice, or an empty one from DriverChanged. Any exception
        /// ends the rebuild silently and leaves the panel as far as it had been built.
        /// </summary>
        public void LoadDriverFields(HardwareDeviceObject DeviceObject)
        {
            try
            {
                DriverDetails DriverDetails = (DriverDetails) Driver.SelectedItem;
                StackPanel DriverFields = FindElement<StackPanel>("DriverFields");
                
                DriverFields.Children.Clear();
                // Creates an instance of the driver named by DriverDetails.Value only to test
                // whether it implements ICashDrawer. The cash drawer checkbox is shown only if it
                // does.
                ReceiptFunctionsCashDrawer.IsVisible = Connections.CreateInstance(DriverDetails.Value) is ICashDrawer;

                foreach (DriverField DriverField in DriverDetails.AdditionalFields)
                {
                    // Every field type except Checkbox gets a caption above it. The checkbox shows
                    // the same resource text as its own content. The resource key is
                    // "DriverFields_" + driver Value + "_" + field Name, so a driver "D" with a
                    // field "Speed" reads key "DriverFields_D_Speed".
                    if (DriverField.Type is not FieldType.Checkbox)
                    {
                        DriverFields.Children.Add(new TextBlock
                        {
                            Classes = { "Caption", "FormLabel" },
                            Text = this.FindResource("DriverFields_"+DriverDetails.Value+"_"+DriverField.Name)!.ToString()
                        });
                    }

                    object Value = "";

                    // A field missing from the stored dictionary throws on lookup. The catch
                    // leaves Value as "", so new fields appear empty or unchecked.
                    try
                    {
                        Value = DeviceObject.AdditionalFields[DriverField.Name];
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                    
                    // A field type other than Text or Checkbox gets its caption but no input
                    // control. The control Name is set to the field name because
                    // FetchAdditionalFields uses it as the dictionary key.
                    switch (DriverField.Type)
                    {
                        case FieldType.Text:
                            DriverFields.Children.Add(new TextBox
                            {
                                Name = DriverField.Name,
                                Text = Value.ToString()
                            });
                            break;
                        
                        case FieldType.Checkbox:
                            DriverFields.Children.Add(new CheckBox
                            {
                                Name = DriverField.Name,
                                IsChecked = Value is true,
                                Content = new TextBlock
                                {
                                    Text = this.FindResource("DriverFields_"+DriverDetails.Value+"_"+DriverField.Name)!.ToString()!
                                }
                            });
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Lists the RS232 ports. A listing failure shows an alert with a resource message, and an
        /// empty result is replaced by the "Empty" placeholder list.
        /// </summary>
        private void InitializeRS232Configuration()
        {
            try
            {
                PortDetails_RS232Port.ItemsSource = new RS232().GetDevices();
            }
            catch (Exception e)
            {
                WindowHelper.CreateWindow<Alert>()
                    .WithException(e)
                    .WithMessage((string) this.FindResource("Settings_Hardware_Device_RS232_Port_List_Failure")!)
                    .ShowDialog(this);
            }

            if (PortDetails_RS232Port.ItemCount == 0)
            {
                PortDetails_RS232Port.ItemsSource = ComboBoxHelper.EmptyList((string) this.FindResource("Empty")!);
            }
            PortDetails_RS232Port.SelectedIndex = 0;
            
            // The serial settings are reset by position in the XAML item lists: the thirteenth
            // baud rate, the fourth data bits entry, and the first stop bits and parity entries.
            // Reordering those items changes these defaults.
            PortDetails_RS232Baudrate.SelectedIndex = 12;
            PortDetails_RS232Databits.SelectedIndex = 3;
            PortDetails_RS232Stopbits.SelectedIndex = 0;
            PortDetails_RS232Parity.SelectedIndex = 0;
        }

        /// <summary>
        /// Works like InitializeRS232Configuration, but for the USB device list and its own failure
        /// message.
        /// </summary>
        private void InitializeUSBConfiguration()
        {
            try
            {
                PortDetails_USBDevice.ItemsSource = new USB().GetDevices();
            }
            catch (Exception e)
            {
                WindowHelper.CreateWindow<Alert>()
                    .WithException(e)
                    .WithMessage((string) this.FindResource("Settings_Hardware_Device_USB_Device_List_Failure")!)
                    .ShowDialog(this);
            }

            if (PortDetails_USBDevice.ItemCount == 0)
            {
                PortDetails_USBDevice.ItemsSource = ComboBoxHelper.EmptyList((string) this.FindResource("Empty")!);
            }
            PortDetails_USBDevice.SelectedIndex = 0;
        }

        /// <summary>
        /// The printer source depends on the driver selected at the moment of the call. The Dymo
        /// driver's own printer query is used when the selected driver string equals its class
        /// name, and the generic printing list otherwise.
        /// </summary>
        private async void InitializePrintingConfiguration()
        {
            try
            {
                if (ComboBoxHelper.GetSelectedItem(Driver) == "IO_Drivers.StickerPrinters.Dymo")
                {
                    // The awaited call can hand control back to the caller before the list is set.
                    // In that case the empty check and the selection of index 0 below run later,
                    // when the query completes.
                    PortDetails_PrintingPrinter.ItemsSource = await IO_Drivers.StickerPrinters.Dymo.GetPrinters();
                }
                else
                {
                    PortDetails_PrintingPrinter.ItemsSource = new Printing().GetDevices();
                }
            }
            catch (Exception e)
            {
                WindowHelper.CreateWindow<Alert>()
                    .WithException(e)
                    .WithMessage((string) this.FindResource("Settings_Hardware_Device_Printing_Printer_List_Failure")!)
                    .ShowDialog(this);
            }

            if (PortDetails_PrintingPrinter.ItemCount == 0)
            {
                PortDetails_PrintingPrinter.ItemsSource = ComboBoxHelper.EmptyList((string) this.FindResource("Empty")!);
            }
            PortDetails_PrintingPrinter.SelectedIndex = 0;
        }

        /// <summary>
        /// The CTEP serial port list reuses the RS232 port listing and the RS232 failure message
        /// resource.
        /// </summary>
        private void InitializeCTEPConfiguration()
        {
            try
            {
                PortDetails_CTEPRS232Port.ItemsSource = new RS232().GetDevices();
            }
            catch (Exception e)
            {
                WindowHelper.CreateWindow<Alert>()
                    .WithException(e)
                    .WithMessage((string) this.FindResource("Settings_Hardware_Device_RS232_Port_List_Failure")!)
                    .ShowDialog(this);
            }

            if (PortDetails_CTEPRS232Port.ItemCount == 0)
            {
                PortDetails_CTEPRS232Port.ItemsSource = ComboBoxHelper.EmptyList((string) this.FindResource("Empty")!);
            }
            PortDetails_CTEPRS232Port.SelectedIndex = 0;
            // Every call resets the TCP port text to "9000", so switching away from CTEP and back
            // discards a typed port.
            PortDetails_CTEPTCPPort.Text = "9000";
        }

        /// <summary>
        /// Collects the driver-specific values by walking the controls that LoadDriverFields placed
        /// in the DriverFields panel. Each value is keyed by the control Name, which is the driver
        /// field name.
        /// </summary>
        private Dictionary<String, Object> FetchAdditionalFields()
        {
            Dictionary<String, Object> AdditionalFields = new Dictionary<String, Object>();
            
            StackPanel DriverFields = FindElement<StackPanel>("DriverFields");

            foreach (TextBox DriverField in DriverFields.GetVisualDescendants().OfType<TextBox>())
            {
                // TextBox values are stored as their text.
                AdditionalFields[DriverField.Name!] = DriverField.Text;
            }
            
            // CheckBox values are stored as booleans, with an unset state stored as false. Because
            // the checkbox loop runs second, a checkbox overwrites a text box that has the same
            // Name.
            foreach (CheckBox DriverField in DriverFields.GetVisualDescendants().OfType<CheckBox>())
            {
                AdditionalFields[DriverField.Name!] = DriverField.IsChecked!.GetValueOrDefault();
            }

            return AdditionalFields;
        }
        
        /// <summary>
        /// Every control is copied into DeviceObject before any check, including the settings of
        /// connection types that are not selected, so those are saved as well. Each failed rule
        /// throws an exception whose message is a resource key. Only the first failing rule is
        /// reported, and the dialog stays open.
        /// </summary>
        public void Save(Object Sender, RoutedEventArgs EventArgs)
        {
            DeviceObject.DeviceType             = ComboBoxHelper.GetSelectedTag(DeviceType);
            DeviceObject.Driver                 = ComboBoxHelper.GetSelectedItem(Driver);
            DeviceObject.Description            = Description.Text ?? "";
            // The selected driver item is cast for its label only when a driver string was read,
            // so an empty driver is saved with an empty label.
            DeviceObject.DriverLabel            = DeviceObject.Driver != "" ? ((DriverDetails) Driver.SelectedItem).Label : "";
            DeviceObject.ConnectionType         = ComboBoxHelper.GetSelectedTag(ConnectionType);
            DeviceObject.ScannerFunctionsArticles         = ScannerFunctionsArticles.IsChecked!.GetValueOrDefault();
            DeviceObject.ScannerFunctionsCustomerIdentify = ScannerFunctionsCustomerIdentify.IsChecked!.GetValueOrDefault();
            DeviceObject.ScannerFunctionsAccountIdentify  = ScannerFunctionsAccountIdentify.IsChecked!.GetValueOrDefault();
            DeviceObject.ReceiptFunctionsReceipt       = ReceiptFunctionsReceipt.IsChecked!.GetValueOrDefault();
            DeviceObject.ReceiptFunctionsReport        = ReceiptFunctionsReport.IsChecked!.GetValueOrDefault();
            DeviceObject.ReceiptFunctionsCashDrawer    = ReceiptFunctionsCashDrawer.IsChecked!.GetValueOrDefault();
            DeviceObject.DocumentFunctionsInvoice = DocumentFunctionsInvoice.IsChecked!.GetValueOrDefault();
            DeviceObject.DocumentFunctionsReport  = DocumentFunctionsReport.IsChecked!.GetValueOrDefault();
            // The selected weight unit and payment method items are parsed back into the integer
            // ids that EditDevice selects by.
            DeviceObject.WeightUnitId             = Parsers.ParseInt(ComboBoxHelper.GetSelectedItem(WeightUnitId));
            DeviceObject.PaymentMethodId          = Parsers.ParseInt(ComboBoxHelper.GetSelectedItem(PaymentMethodId));
            DeviceObject.WeightUnitLinked         = WeightUnitLinked.IsChecked!.GetValueOrDefault();
            DeviceObject.AdditionalFields         = FetchAdditionalFields();

            DeviceObject.Share = ComboBoxHelper.GetSelectedTag(ShareConnection).Equals("Y");
            DeviceObject.SharePort = Parsers.ParseInt(ShareConnection_Port.Text);
            
            DeviceObject.RS232Port       = ComboBoxHelper.GetSelectedItem(PortDetails_RS232Port);
            DeviceObject.RS232Baudrate   = Parsers.ParseInt(ComboBoxHelper.GetSelectedTag(PortDetails_RS232Baudrate));
            DeviceObject.RS232Databits   = Parsers.ParseInt(ComboBoxHelper.GetSelectedTag(PortDetails_RS232Databits));
            DeviceObject.RS232Stopbits   = Parsers.ParseInt(ComboBoxHelper.GetSelectedTag(PortDetails_RS232Stopbits));
            DeviceObject.RS232Parity     = ComboBoxHelper.GetSelectedTag(PortDetails_RS232Parity);
            DeviceObject.USBDevice                 = ComboBoxHelper.GetSelectedItem(PortDetails_USBDevice);
            DeviceObject.TCPHostname               = PortDetails_TCPHostname.Text;
            DeviceObject.TCPPort                   = Parsers.ParseInt(PortDetails_TCPPort.Text);
            DeviceObject.PrintingPrinter           = ComboBoxHelper.GetSelectedItem(PortDetails_PrintingPrinter);
            // The CTEP connection type is chosen by tag, as EditDevice selects it.
            DeviceObject.CTEPConnectionType        = ComboBoxHelper.GetSelectedTag(PortDetails_CTEPConnectionType);
            DeviceObject.CTEPRS232Port             = ComboBoxHelper.GetSelectedItem(PortDetails_CTEPRS232Port);
            DeviceObject.CTEPTCPPort               = Parsers.ParseInt(PortDetails_CTEPTCPPort.Text);
            
            // A new record gets its GUID here, before validation. If a check fails and the user
            // saves again, the same id is kept because DeviceObject is reused.
            if (DeviceObject.DeviceId is null)
            {
                DeviceObject.DeviceId = Guid.NewGuid().ToString();
            }

            try
            {
                if (DeviceObject.Driver.Equals(""))
                {
                    throw new Exception("Settings_Hardware_Device_Driver_Exception");
                }

                if (DeviceObject.Description.Equals(""))
                {
                    throw new Exception("Settings_Hardware_Device_Description_Exception");
                }

                // A shared device needs a nonzero port that no other device already shares and
                // that no other CTEP device uses as its TCP port. Devices with this record's
                // DeviceId are skipped, so an edited device never clashes with its own stored
                // entry. For example, if another device already shares port 5000, this device
                // cannot share 5000 too.
                if (DeviceObject.Share)
                {
                    if (DeviceObject.SharePort.Equals(0))
                    {
                        throw new Exception("Settings_Hardware_Device_TCPShare_Exception_Port");
                    }

                    foreach (HardwareDeviceObject Device in AllDevicesList)
                    {
                        if (Device.DeviceId.Equals(DeviceObject.DeviceId)) continue;
                        if (Device.Share && Device.SharePort.Equals(DeviceObject.SharePort))
                        {
                            throw new Exception("Settings_Hardware_Device_TCPShare_Exception_Port_InUse");
                        }
                        if (Device.ConnectionType.Equals("CTEP") && Device.CTEPConnectionType.Equals("TCP") && Device.CTEPTCPPort.Equals(DeviceObject.SharePort))
                        {
                            throw new Exception("Settings_Hardware_Device_TCPShare_Exception_Port_InUse");
                        }
                    }
                    
                }

                // Scanners, receipt printers and document printers must have at least one of their
                // function boxes checked. Other device types have no function rule.
                switch (DeviceObject.DeviceType)
                {
                    case "BarcodeScanner":
                        if (!DeviceObject.ScannerFunctionsArticles
                            && !DeviceObject.ScannerFunctionsCustomerIdentify
                            && !DeviceObject.ScannerFunctionsAccountIdentify)
                        {
                            throw new Exception("Settings_Hardware_Device_ScannerFunctions_Exception");
                        }

                        break;

                    case "ReceiptPrinter":
                        if (!DeviceObject.ReceiptFunctionsReceipt
                            && !DeviceObject.ReceiptFunctionsReport
                            && !DeviceObject.ReceiptFunctionsCashDrawer)
                        {
                            throw new Exception("Settings_Hardware_Device_ReceiptFunctions_Exception");
                        }

                        break;

                    case "DocumentPrinter":
                        if (!DeviceObject.DocumentFunctionsInvoice
                            && !DeviceObject.DocumentFunctionsReport)
                        {
                            throw new Exception("Settings_Hardware_Device_DocumentFunctions_Exception");
                        }

                        break;
                }

                switch (DeviceObject.ConnectionType)
                {
                    case "RS232":
                        if (DeviceObject.RS232Port.Equals(""))
                        {
                            throw new Exception("Settings_Hardware_Device_RS232_Exception_Port");
                        }

                        // An RS232 port clashes with another RS232 device's port or with any CTEP
                        // device's stored serial port, whichever CTEP mode that device uses.
                        foreach (HardwareDeviceObject Device in AllDevicesList)
                        {
                            if (Device.DeviceId.Equals(DeviceObject.DeviceId)) continue;
                            if (Device.ConnectionType.Equals("RS232") && Device.RS232Port.Equals(DeviceObject.RS232Port) ||
                                Device.ConnectionType.Equals("CTEP") && Device.CTEPRS232Port.Equals(DeviceObject.RS232Port))
                            {
                                throw new Exception("Settings_Hardware_Device_RS232_Exception_Port_InUse");
                            }
                        }

                        break;

                    case "USB":
                        if (DeviceObject.USBDevice.Equals(""))
                        {
                            throw new Exception("Settings_Hardware_Device_USB_Exception_Device");
                        }

                        // A USB device can be claimed by only one USB connection.
                        foreach (HardwareDeviceObject Device in AllDevicesList)
                        {
                            if (Device.DeviceId.Equals(DeviceObject.DeviceId)) continue;
                            if (Device.ConnectionType.Equals("USB") && Device.USBDevice.Equals(DeviceObject.USBDevice))
                            {
                                throw new Exception("Settings_Hardware_Device_USB_Exception_Device_InUse");
                            }
                        }

                        break;

                    // A TCP connection needs a hostname and a nonzero port. It is not checked for
                    // clashes with other devices.
                    case "TCP":
                        if (DeviceObject.TCPHostname.Equals(""))
                        {
                            throw new Exception("Settings_Hardware_Device_TCP_Exception_Hostname");
                        }

                        if (DeviceObject.TCPPort.Equals(0))
                        {
                            throw new Exception("Settings_Hardware_Device_TCP_Exception_Port");
                        }
                        break;

                    case "Printing":
                        if (DeviceObject.PrintingPrinter.Equals(""))
                        {
                            throw new Exception("Settings_Hardware_Device_Printing_Exception_Printer");
                        }
                        break;

                    // Which field is required depends on the CTEP mode: a serial port for "RS232"
                    // and a nonzero TCP port for "TCP".
                    case "CTEP":
                        if (DeviceObject.CTEPConnectionType == "RS232" && DeviceObject.CTEPRS232Port.Equals(""))
                        {
                            throw new Exception("Settings_Hardware_Device_RS232_Exception_Port");
                        }
                        
                        if (DeviceObject.CTEPConnectionType == "TCP" && DeviceObject.CTEPTCPPort.Equals(0))
                        {
                            throw new Exception("Settings_Hardware_Device_CTEP_Exception_TCPPort");
                        }

                        // The serial port clash check runs in every CTEP mode, using whatever
                        // serial port the CTEP control holds.
                        foreach (HardwareDeviceObject Device in AllDevicesList)
                        {
                            if (Device.DeviceId.Equals(DeviceObject.DeviceId)) continue;
                            if (Device.ConnectionType.Equals("RS232") && Device.RS232Port.Equals(DeviceObject.CTEPRS232Port) ||
                                Device.ConnectionType.Equals("CTEP") && Device.CTEPRS232Port.Equals(DeviceObject.CTEPRS232Port))
                            {
                                throw new Exception("Settings_Hardware_Device_RS232_Exception_Port_InUse");
                            }
                            
                            // In TCP mode the port also clashes with another CTEP device's TCP
                            // port, with any device's shared port, or with this device's own share
                            // port.
                            if (DeviceObject.CTEPConnectionType == "TCP")
                            {
                                if (Device.ConnectionType.Equals("CTEP") && Device.CTEPTCPPort.Equals(DeviceObject.CTEPTCPPort)
                                    || Device.Share && Device.SharePort.Equals(DeviceObject.CTEPTCPPort)
                                    || DeviceObject.Share && DeviceObject.SharePort.Equals(DeviceObject.CTEPTCPPort))
                                {
                                    throw new Exception("Settings_Hardware_Device_CTEP_Exception_TCPPort_InUse");
                                }
                            }
                        }
                        break;
                }
                
                // The dialog closes with the validated record as its result only after every check
                // has passed.
                Close(DeviceObject);
            }
            catch (Exception e)
            {
                // The exception message is used as a resource key, and the alert shows the
                // localized text for it.
                WindowHelper.CreateWindow<Alert>()
                    .WithMessage(this.FindResource(e.Message)!.ToString())
                    .ShowDialog(this);
            }
        }

        public void Cancel(Object Sender, RoutedEventArgs EventArgs)
        {
            // Closes with null so the caller can tell that nothing was saved or deleted.
            Close(null);
        }
        
        /// <summary>
        /// Flags the record as deleted and returns it without running any of Save's checks or
        /// reading the controls.
        /// </summary>
        public void Delete(Object Sender, RoutedEventArgs EventArgs)
        {
            DeviceObject.Deleted = true;
            Close(DeviceObject);
        }
    }
}
