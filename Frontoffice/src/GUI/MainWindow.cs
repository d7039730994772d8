using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using AvaloniaTools;
using CheckoutCore.Hardware.Implementations;
using Database;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CheckoutCore;
using Moment;
using Avalonia.Markup.Xaml;
using System.Threading;
using CheckoutCore.Hardware;
using System.Collections.Generic;
using CheckoutCore.DataHandlers;
using Newtonsoft.Json.Linq;
using Platform.GUI.Messages;
using Avalonia.Media.Imaging;
using System.Reflection;
using Frontoffice.GUI.Theme;
using IO_Drivers.Interfaces;
using IO_Drivers;
using CheckoutCore.DAO;
using Platform.GUI;
using NP.Utilities;
using Platform;

namespace Frontoffice.GUI;

public class MainWindow: WindowHelper
{
    private string InputRule { get; set; } = "";

    // Visual elements
    private Canvas Canvas;
    private Border ReceiptElement;
    private ThemeReceipt ReceiptLines;
    private Receipt Receipt;
    private string[] ReceiptVisibleColumns;
    private DateTime LastUserInteraction = DateTime.Now;

    public static POSConfigurationsDAO Configuration;
    private CustomerDisplayWindow CustomerDisplay;
    private int DarkThemeIdx = -1;

    public static SettingsObject CurrentSettings;

    private Confirm AwaitManagerScan;

    // Last entered input rule. Used by the = button in case the user wants to repeat the action
    private InputRuleDetails PreviousInput;

    // Used by the direct print option
    private string LastFinishedReceiptNumber;

    [System.Runtime.InteropServices.DllImport("kernel32.dll")]
    private static extern IntPtr LoadLibrary(string dllToLoad);

    public MainWindow()
    {
        AvaloniaXamlLoader.Load(this);

        Canvas = FindElement<Canvas>("Canvas");
        ReceiptElement = FindElement<Border>("Receipt");
        ReceiptLines = FindElement<ThemeReceipt>("ReceiptLines");

        // Display the current date time on the top right of the screen
        DisplayCurrentDateTime();

        // Load the defaults from the system (database and configuration file)
        Load();

        // Initialize all hardware events
        InitializeHardwareEvents();

        // Handle the initial hardware initialization
        HandleHardware();

        // Handle database synchronisation
        Platform.DatabaseSynchronisation.SyncStateChanged += DatabaseSyncStatusCallback;
        Platform.DatabaseSynchronisation.AutoSync();

        // Check if an account is logged in. If not, ask for a login
        HandleLogin();

        // Start the thread that detects the idle timeout for the auto lock screen (a background
        // thread, so its endless loop does not keep the process alive after the last window)
        new Thread(DetectAutoLockScreen) { IsBackground = true }.Start();
    }

    /// <summary>
    /// The sync callback can come from a non-UI thread, so every update goes through the
    /// dispatcher.
    /// </summary>
    private void DatabaseSyncStatusCallback(Platform.DatabaseSyncProgress Progress, string Table, int Percentage)
    {
        // Always dispatch the update to the ui thread to guarantee it will update correctly
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            StackPanel DatabaseSyncPanel = FindElement<StackPanel>("DatabaseSyncPanel");
            TextBlock DatabaseSync = FindElement<TextBlock>("DatabaseSync");

            switch (Progress)
            {
                case Platform.DatabaseSyncProgress.Download:
                    DatabaseSyncPanel.IsVisible = true;
                    DatabaseSync.Text = this.FindResource("DatabaseSync_Downloading").ToString();
                    break;
                case Platform.DatabaseSyncProgress.CreateTable:
                    DatabaseSyncPanel.IsVisible = true;
                    // {0} in the resource text is replaced by the table name.
                    DatabaseSync.Text = this.FindResource("DatabaseSync_CreateTable").ToString().Replace("{0}", Table);
                    break;
                case Platform.DatabaseSyncProgress.InsertData:
                    DatabaseSyncPanel.IsVisible = true;
                    DatabaseSync.Text = this.FindResource("DatabaseSync_InsertData").ToString().Replace("{0}", Table) + " (" + Percentage.ToString() + "%)";
                    break;
                case Platform.DatabaseSyncProgress.Complete:
                    DatabaseSyncPanel.IsVisible = false;
                    DatabaseSync.Text = "";
                    break;
            }
        });
    }

    private async Task HandleLogin()
    {
        // Load the state of the system and check which account is logged in and pass this on to the gui of the logged in account
        CurrentStateObject state = CurrentState.FetchCurrentState();

        // An account id above 0 means someone is logged in. Anything else forces the login flow.
        if (state.AccountId > 0)
        {
            // Login this user on the interface
            Receipts.CurrentAccount = Accounts.FetchAccount(state.AccountId);
            FindElement<TextBlock>("CurrentAccount").Text = Receipts.CurrentAccount.account_display;

            if (CustomerDisplay != null)
            {
                CustomerDisplay.SetClosed(false);
            }
        }
        else
        {
            await Logout(false);
        }
    }

    private void Clear()
    {
        // The first child of the canvas stays. Everything after it is removed before the interface
        // is drawn again.
        foreach (Control Element in Canvas.Children.Skip(1).ToList())
        {
            Canvas.Children.Remove(Element);
        }

        // An open layer closes too: its buttons are drawn again only when it is opened.
        foreach (ThemeOverlay Overlay in Canvas.GetVisualDescendants().OfType<ThemeOverlay>())
        {
            Overlay.IsVisible = false;
        }
    }

    /// <summary>
    /// Loads the defaults, the configuration and the interface
    /// </summary>
    private void Load()
    {
        DisplayDefaults();
        CurrentSettings = Settings.FetchSettings();
        LoadConfiguration();
        DrawInterface();

        if (CustomerDisplay == null)
        {
            HandleCustomerDisplay();
        }

        // Active receipts are loaded on the UI thread after 250 ms instead of in the constructor
        // flow.
        Dispatcher.UIThread.InvokeAsync(async () =>
        {
            await Task.Delay(250);
            await LoadActiveReceipts();
        });
    }

    /// <summary>
    /// Loads the POS configuration for the current settings
    /// </summary>
    public static void LoadConfiguration()
    {
        if (CurrentSettings != null)
        {
            Configuration = POSConfigurations.FetchConfiguration(CurrentSettings.ConfigurationId);
        }
    }

    /// <summary>
    /// Opens the customer display window on the secondary screen
    /// </summary>
    private void HandleCustomerDisplay()
    {
        Dispatcher.UIThread.InvokeAsync(async () =>
        {
            await Task.Delay(250);

            // An existing customer display window is closed first, so a reload never leaves two of
            // them.
            if (CustomerDisplay != null)
            {
                CustomerDisplay.Close();
            }

            // A customer display window is only created with a second screen and a display type
            // other than NONE. Type CUSTOM loads its layout from the configuration.
            if (Screens.All.Count > 1 && Configuration.config_customerDisplay != "NONE")
            {
                Avalonia.Platform.Screen SecondaryScreen = Screens.All.Where((Avalonia.Platform.Screen Screen) => !Screen.IsPrimary).FirstOrDefault();

                CustomerDisplay = Configuration.config_customerDisplay == "CUSTOM" ? CreateWindow<CustomerDisplayWindow>(Configuration.config_customerDisplayCustomXaml) : CreateWindow<CustomerDisplayWindow>().WithConfiguration(Configuration);
                CustomerDisplay.Position = new PixelPoint(SecondaryScreen.Bounds.X, SecondaryScreen.Bounds.Y);
                CustomerDisplay.Width = SecondaryScreen.Bounds.Width;
                CustomerDisplay.Height = SecondaryScreen.Bounds.Height;
                CustomerDisplay.Show();

                await Task.Delay(500);

                // Show the closed state when no account is logged in
                CurrentStateObject State = CurrentState.FetchCurrentState();
                // With no logged-in account the display shows the closed state and no receipt.
                if (State.AccountId <= 0)
                {
                    CustomerDisplay.SetClosed(true);
                    return;
                }

                CustomerDisplay.DisplayReceipt(Receipt);
            }
        });
    }

    /// <summary>
    /// Switches to fullscreen when enabled in the settings
    /// </summary>
    private void HandleFullScreen()
    {
        // Fullscreen is never switched on macOS.
        if (!System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
        {
            WindowState = CurrentSettings.Fullscreen == "Y" ? WindowState.FullScreen : WindowState.Normal;
        }
    }

    /// <summary>
    /// Initializes all hardware events 
    /// </summary>
    private void InitializeHardwareEvents()
    {
        BarcodeScanners.BarcodeScanned += HandleScannedBarcode;
    }

    /// <summary>
    /// Initializes the hardware
    /// </summary>
    private void HandleHardware()
    {
        // The scanner is disabled while the hardware reconnects and enabled only after
        // Connections.Start finishes on the background thread, so no scans arrive halfway through.
        DisableBarcodeScanner();

        // Disconnect remaining active connections
        CheckoutCore.Hardware.Connections.Stop();

        // Fetch the configuration to see if any hardware need to be initialized
        SettingsObject CurrentSettings = Settings.FetchSettings();

        new Thread(async () =>
        {
            // Ask the framework to connect the hardware
            await CheckoutCore.Hardware.Connections.Start(CurrentSettings.Hardware);

            // Enable the barcode scanner
            EnableBarcodeScanner();
        }).Start();
    }

    /// <summary>
    /// Enables the barcode scanner
    /// </summary>
    private void EnableBarcodeScanner()
    {
        Hardware.EnableScanner(new ScanType[] { ScanType.Article, ScanType.CustomerIdentify, ScanType.AccountIdentify });
    }

    /// <summary>
    /// Disables the barcode scanner
    /// </summary>
    private void DisableBarcodeScanner()
    {
        Hardware.DisableScanner(new ScanType[] { ScanType.Article, ScanType.CustomerIdentify, ScanType.AccountIdentify });
    }

    /// <summary>
    /// Handles a barcode from the scanner as input
    /// </summary>
    private void HandleScannedBarcode(object Sender, CheckoutCore.Hardware.Implementations.BarcodeScannedEventArgs Args)
    {
        HandleUserInteraction();

        Dispatcher.UIThread.InvokeAsync(async () =>
        {
            try
            {
                // A manager may scan his/her token while the manager confirmation is open
                if (AwaitManagerScan != null)
                {
                    AddTextToInputRule(Args.Barcode);
                    await ConfirmInput();
                    AwaitManagerScan.Close(false);
                    return;
                }

                WindowHelper TopMostWindow = GetTopMostWindow();
                if (TopMostWindow != null)
                {
                    // A scan on the finish screen closes it and starts the next sale with the
                    // scanned code.
                    if (TopMostWindow is ReceiptFinishWindow FinishWindow)
                    {
                        FinishWindow.Close();
                        AddTextToInputRule(Args.Barcode);
                        await ConfirmInput();
                        return;
                    }

                    // Any other dialog on top swallows the scan, so articles are not booked behind
                    // open windows.
                    if (!(TopMostWindow is MainWindow))
                    {
                        return;
                    }
                }

                AddTextToInputRule(Args.Barcode);
                await ConfirmInput();
            }
            catch (Exception Exception)
            {
                Console.WriteLine(Exception.StackTrace);
            }
        });
    }

    /// <summary>
    /// Loads the themes from the configuration file
    /// </summary>
    public void DrawInterface()
    {
        ThemeButtonGrid.ResetAll(this);
        ReceiptLines.UpdateReceiptColumns(Configuration.config_interfaceReceiptColumns.ToArray());

        // Iterate through the buttons and connect all the elements
        foreach (POSConfigurationsButtonsDAO Button in Configuration.config_buttons)
        {
            // Find the grid to draw this on
            ThemeButtonGrid ButtonGrid = ThemeButtonGrid.FindGrid(this, Button.button_element);

            // Handover drawing of the button to the ButtonGrid
            ButtonGrid.AttachButtonProperties(Button.button_positionX, Button.button_positionY, Button);
        }
    }

    /// <summary>
    /// Loads all mutable parts of the screenlayout. This is used when a receipt is added/removed/updated
    /// </summary>
    public async Task LoadActiveReceipts()
    {
        // Get all active receipts
        ReceiptsInfo ReceiptsInfo = Receipts.FetchActiveReceipts();
        await ReceiptLines.SetSlots(ReceiptsInfo.ActiveReceipts.ToArray());

        // Load the current shown receipt
        LoadReceipt(ReceiptsInfo.SelectedReceipt);
    }

    /// <summary>
    /// Creates a new receipt and sets is active on the front end
    /// </summary>
    public void CreateReceiptSlot(object Sender, RoutedEventArgs Args)
    {
        // Check if we're at the point where we create too many active receipts
        if (Receipts.FetchActiveReceipts().ActiveReceipts.Count == 5)
        {
            // Show a messagebox to inform the user
            CreateWindow<Alert>().WithMessage(this.FindResource("Slots_Max_Reached").ToString()).ShowDialog(this);
        }
        else
        {
            // Create the new receipt
            Receipts.CreateReceipt();
            LoadActiveReceipts();
        }
    }

    /// <summary>
    /// Loads a receipt based on the receiptnumber contained in the eventargs
    /// </summary>
    public void LoadReceipt(object Sender, SelectSlotRoutedEventArgs Args)
    {
        LoadReceipt(Args.ReceiptNumber);
    }

    /// <summary>
    /// Loads the active receipt and updates the receiptlines element
    /// </summary>
    private void LoadReceipt(string ReceiptNumber)
    {
        // Register the current receipt as active in the receipts provider
        Receipts.SetActiveReceipt(ReceiptNumber);

        // Load the Receipt             
        Receipt = new Receipt(ReceiptNumber);
        HandleReceiptUpdate();
    }

    /// <summary>
    /// Updates the receiptlines element
    /// </summary>
    private void UpdateReceiptLines()
    {
        ReceiptLines.SetActiveReceipt(Receipt.GetOrder());
    }

    /// <summary>
    /// Displays the deffaults from the system
    /// </summary>
    private void DisplayDefaults()
    {
        try
        {
            LocationDAO CurrentLocation = CheckoutCore.Location.FetchLocation();
            SettingsObject CurrentSettings = Settings.FetchSettings();

            FindElement<TextBlock>("AppVersion").Text = "v" + Assembly.GetExecutingAssembly().GetName().Version?.ToString();
            FindElement<TextBlock>("Location").Text = CurrentLocation.location_companyname ?? "";
            FindElement<TextBlock>("DeviceDescription").Text = CurrentSettings.DeviceDescription;

            HandleDarkTheme(CurrentSettings.DarkMode == "ON");

            // Enable the on-screen keyboard when enabled in the settings
            OnScreenKeyBoard.Enable(CurrentSettings.OnScreenKeyBoard == "Y");
        }
        catch (Exception Exception)
        {
            CreateWindow<Alert>().WithException(Exception).ShowDialog(this);
        }
    }

    /// <summary>
    /// Handles the dark theme option
    /// </summary>
    private void HandleDarkTheme(bool Enable)
    {
        // Either enable or disable the darkmode options
        Application.Current.RequestedThemeVariant = Enable ? ThemeVariant.Dark : ThemeVariant.Light;

        // Enable or disable the dark class for elements which provide special css properties
        if (Enable && !Classes.Contains("Dark"))
        {
            Classes.Add("Dark");
        }
        else if (!Enable && Classes.Contains("Dark"))
        {
            Classes.Remove("Dark");
        }
    }

    /// <summary>
    /// Displays the current datetime
    /// </summary>
    private void DisplayCurrentDateTime()
    {
        new Thread(() =>
        {
            while (true)
            {
                // The clock thread never ends (it is a background thread, so it does not keep the
                // process alive). It posts an update to the UI thread once per second.
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    FindElement<TextBlock>("CurrentDate").Text = new Moment.Moment().ToString("dddd LL");
                    FindElement<TextBlock>("CurrentTime").Text = new Moment.Moment().ToString("LTS");
                });

                Thread.Sleep(1000);
            }
        }) { IsBackground = true }.Start();
    }

    public void HandleKeyPressEvent(object Sender, KeyEventArgs Args)
    {
        // If we can identify the key we don't need the event forwarded
        Args.Handled = true;
        // The key counts as handled unless the default branch resets it. Only handled keys count
        // as user activity for the auto lock.
        switch (Args.Key)
        {
            case Key.NumPad0:
            case Key.D0:
                AddTextToInputRule("0");
                break;
            case Key.NumPad1:
            case Key.D1:
                AddTextToInputRule("1");
                break;
            case Key.NumPad2:
            case Key.D2:
                AddTextToInputRule("2");
                break;
            case Key.NumPad3:
            case Key.D3:
                AddTextToInputRule("3");
                break;
            case Key.NumPad4:
            case Key.D4:
                AddTextToInputRule("4");
                break;
            case Key.NumPad5:
            case Key.D5:
                AddTextToInputRule("5");
                break;
            case Key.NumPad6:
            case Key.D6:
                AddTextToInputRule("6");
                break;
            case Key.NumPad7:
            case Key.D7:
                AddTextToInputRule("7");
                break;
            case Key.NumPad8:
            case Key.D8:
                AddTextToInputRule("8");
                break;
            case Key.NumPad9:
            case Key.D9:
                AddTextToInputRule("9");
                break;
            case Key.Multiply:
            case Key.X:
                AddTimesToInputRule();
                break;
            case Key.Return:
                ConfirmInput();
                break;
            case Key.Back:
                BackspaceInputRule();
                break;
            case Key.Escape:
            case Key.Delete:
                ClearInputRule();
                break;
            default:
                Args.Handled = false;
                break;
        }

        if (Args.Handled)
        {
            HandleUserInteraction();
        }
    }

    public void HandleWindowOpened(object Sender, EventArgs Args)
    {
        HandleFullScreen();
    }

    public void GotWindowFocus(object Sender, GotFocusEventArgs Args)
    {
        HandleUserInteraction();
    }

    public void HandleUserInteraction()
    {
        LastUserInteraction = DateTime.Now;
    }

    private void DetectAutoLockScreen()
    {
        while (true)
        {
            // Calculate the difference between now and the last (registered) user interaction
            TimeSpan LastInteraction = DateTime.Now - LastUserInteraction;

            // Check if we've reached the autoblock delay and the topmost window is the main window
            // If you have the lockscreen open you don't want to open it twice (on top of the old one)
            if (Configuration.config_autoBlock > 0 && LastInteraction.TotalMinutes >= Configuration.config_autoBlock && GetTopMostWindow() is MainWindow)
            {
                // This loop runs on its own thread, so the lock screen is dispatched to the UI
                // thread.
                Dispatcher.UIThread.InvokeAsync(LockScreen);
            }

            Thread.Sleep(1000);
        }
    }

    public async Task HandlePOSAction(POSConfigurationsButtonsDAO Button)
    {
        try
        {
            if (Button == null)
            {
                return;
            }
            
            string Action = Button.button_action;

            if (Action.IsNullOrEmpty())
            {
                return;
            }

            HandleUserInteraction();

            // First check if the action requires manager authentication                     
            if (Button.button_availability == "MANAGER" && !Receipts.CurrentAccount.account_levels.Contains("MANAGER") && (Receipt.GetOrder().order_managerId == null || Receipt.GetOrder().order_managerId == 0))
            {
                // AwaitManagerScan stays set while the dialog is open. HandleScannedBarcode uses
                // it to route a scanned manager token to ConfirmInput and then closes this dialog
                // with false.
                AwaitManagerScan = CreateWindow<Confirm>();
                if (await AwaitManagerScan.WithTitle(this.FindResource("Manager_Required").ToString()).WithMessage(this.FindResource("Manager_Required_Info").ToString()).WithButtonTexts(this.FindResource("Manager_Required_Login").ToString(), this.FindResource("Cancel").ToString()).ShowDialog<bool>(this))
                {
                    // Ask for login
                    int AccountId = await CreateWindow<LoginWindow>().ManagerOnly().Cancelable().ShowDialog<int>(this);
                    if (AccountId > 0)
                    {
                        // Pass this information to the receipt
                        AccountsDAO Manager = Accounts.FetchAccount(AccountId);
                        Receipt.SetManager(Manager);

                        // Try to handle the action again
                        HandlePOSAction(Button);

                        AwaitManagerScan = null;
                        return;
                    }
                }

                AwaitManagerScan = null;

                // Handle the POS action if the Manager has been set after scanning his/her token
                if (Receipt.GetOrder().order_managerId > 0)
                {
                    HandlePOSAction(Button);
                }

                return;
            }

            switch (Action)
            {
                case "ADDTEXT":
                    AddTextToInputRule(Button.button_text);
                    break;
                case "TIMES":
                    AddTimesToInputRule();
                    break;
                case "RETURN":
                    AddReturnToInputRule();
                    break;
                case "OPENPRICE":
                    AddOpenPriceToInputRule();
                    break;
                case "BACKSPACE":
                    BackspaceInputRule();
                    break;
                case "CLEAR":
                    ClearInputRule();
                    break;
                case "READARTICLE":
                    AddReadArticleToRule();
                    break;
                case "SEARCHARTICLE":
                    await SearchArticle();
                    break;
                case "SEARCHDEPOSITDELIVERED":
                    await SearchDeposit(false);
                    break;
                case "SEARCHDEPOSITRETURN":
                    await SearchDeposit(true);
                    break;
                case "ARTICLE":
                    await AddArticleToReceipt(Button.button_articleId.GetValueOrDefault(), FetchInputRuleDetails(false, true, true), 0);
                    break;
                case "DEPARTMENT":
                    AddGroupBookingToReceipt(Button.button_departmentId.GetValueOrDefault(), (Button.button_departmentReturn ?? "N") == "Y");
                    break;
                case "DEPOSITDELIVERED":
                    AddDepositToReceipt(Button.button_depositId.GetValueOrDefault(), false);
                    break;
                case "DEPOSITRETURN":
                    AddDepositToReceipt(Button.button_depositId.GetValueOrDefault(), true);
                    break;
                case "FREEDEPOSITDELIVERED":
                    await AddFreeDepositToReceipt(false);
                    break;
                case "FREEDEPOSITRETURN":
                    await AddFreeDepositToReceipt(true);
                    break;
                case "CORRECTION":
                    await Correction(); 
                    break;
                case "DISCOUNT":
                    // When the button asks for the value, 0 is passed. ManualDiscount and
                    // OrderDiscount then take the value from the input or from a window.
                    await ManualDiscount(Button.button_reasonId.GetValueOrDefault(), Button.button_discountType, (Button.button_discountValueInput ?? "N") == "Y" ? 0 : Button.button_discountValue.GetValueOrDefault());
                    break;
                case "ORDERDISCOUNT":
                    await OrderDiscount(Button.button_reasonId.GetValueOrDefault(), Button.button_discountType, (Button.button_discountValueInput ?? "N") == "Y" ? 0 : Button.button_discountValue.GetValueOrDefault());
                    break;
                case "CANCEL":
                    await CancelReceipt();
                    break;
                case "SUBTOTAL":
                    Subtotal();
                    break;
                case "TOTAL":
                    Total();
                    break;
                case "TEXT":
                    await AddTextRuleToReceipt();
                    break;
                case "SETTINGS":
                    await SystemSettings();
                    break;
                case "CUSTOMER":
                    await HandleCustomer();
                    break;
                case "PRICELEVEL":
                    // Buttons without a price level use level 1.
                    Pricelevel(Button.button_pricelevel ?? 1);
                    break;
                case "LOGOUT":
                    await Logout(true);
                    break;
                case "LOCK":
                    await LockScreen();
                    break;
                case "DRAWER":
                    await OpenDrawer(false);
                    break;
                case "CONFIRM":
                    await ConfirmInput();
                    break;
                case "PAYMENT":
                    await HandlePayment(Button.button_paymentMethodId.GetValueOrDefault());
                    break;
                case "ONACCOUNT":
                    await ReceiptOnAccount();
                    break;
                case "PRINT":
                    await PrintReceipt();
                    break;
                case "OPENLAYER":
                    OpenOverlay(Button.button_openLayerId.GetValueOrDefault(), Button.button_openLayerAutoClose == "Y");
                    break;
                case "CLOSELAYER":
                    CloseOverlay(Button);
                    break;
                case "HISTORY":
                    CreateWindow<HistoryWindow>().ShowDialog(this);
                    break;
                case "TRAINING":
                    ToggleTrainingMode();
                    break;
                case "REPORT":
                    List<int> SaleZones = new();

                    // Sale zones are stored as a comma-separated list. "1,3" opens the report for
                    // zones 1 and 3.
                    Button.button_reportSaleZones.Split(",").DoForEach((ZoneId) =>
                    {
                        SaleZones.Add(ZoneId.ParseInt());
                    });

                    CreateWindow<ReportWindow>().InitializeForSaleZones(SaleZones.ToArray()).ShowDialog(this);
                    break;
                case "DRAWERCOUNT":
                    CreateWindow<DrawersWindow>().ShowDialog(this);
                    break;
                case "INVOICEPAYMENT":
                    CreateWindow<UnpayedInvoicesWindow>().ShowDialog(this);
                    break;
                case "CASHKEEPER":
                    OpenCashKeeperManager();
                    break;
                default:
                    await CreateWindow<Alert>().WithMessage("There is no implementation for the POS function \"" + Action + "\"").ShowDialog(this);
                    break;
            }
        }
        catch (Exception Exception)
        {
            await CreateWindow<Alert>().WithException(Exception).ShowDialog(this);
        }
    }

    private void HandleNumPadEntry(object Sender, RoutedEventArgs Args)
    {
        AddTextToInputRule(((ThemeButton) Sender).Text);
    }

    private void HandleNumPadTimes(object Sender, RoutedEventArgs Args)
    {
        AddTimesToInputRule();
    }

    private void HandleNumPadBackspace(object Sender, RoutedEventArgs Args)
    {
        BackspaceInputRule();
    }

    private void HandleNumPadClear(object Sender, RoutedEventArgs Args)
    {
        ClearInputRule();
    }

    private void HandleNumPadReturn(object Sender, RoutedEventArgs Args)
    {
        ConfirmInput();
    }

    private void AddTextToInputRule(string Text)
    {
        InputRule += Text;
        UpdateInputRuleDisplay();
    }

    private void AddTimesToInputRule()
    {
        // Each marker may appear at most once in the input. Pressing the button again does
        // nothing, so a parse never finds two of the same marker.
        if (!InputRule.Contains("[X]"))
        {
            InputRule += "[X]";
            UpdateInputRuleDisplay();
        }
    }

    private void AddReturnToInputRule()
    {
        string ReturnInInputRule = "[" + this.FindResource("InputRule_Return")?.ToString() + "]";

        if (!InputRule.Contains(ReturnInInputRule))
        {
            InputRule += ReturnInInputRule;
            UpdateInputRuleDisplay();
        }
    }

    private void AddReadArticleToRule()
    {
        string ReadArticleInInputRule = "[" + this.FindResource("InputRule_ReadArticle")?.ToString() + "]";

        if (!InputRule.Contains(ReadArticleInInputRule))
        {
            InputRule += ReadArticleInInputRule;
            UpdateInputRuleDisplay();
        }
    }

    private void AddOpenPriceToInputRule()
    {
        string OpenPriceInInputRule = "[" + this.FindResource("InputRule_OpenPrice")?.ToString() + "]";
        
        if (!InputRule.Contains(OpenPriceInInputRule))
        {
            InputRule += OpenPriceInInputRule;
            UpdateInputRuleDisplay();
        }
    }

    private void BackspaceInputRule()
    {
        if (InputRule.Length > 0)
        {
            if (InputRule[InputRule.Length - 1] == ']')
            {
                // If this last character is an "end of instruction" symbol then we'll need to delete the entire instruction rather than backspacing only a character
                InputRule = InputRule.Substring(0, InputRule.LastIndexOf('['));
            }
            else
            {
                // Delete the last character as normal
                InputRule = InputRule.Substring(0, InputRule.Length - 1);
            }

            UpdateInputRuleDisplay();
        }
    }

    private void ClearInputRule()
    {
        // Clear the input rule field
        InputRule = "";
        UpdateInputRuleDisplay();
    }

    private void UpdateInputRuleDisplay()
    {
        FindElement<TextBlock>("InputRule").Text = InputRule;
    }

    public async Task ConfirmInput()
    {
        // Remember the variables set by the previous input (it's later used to add 1 when an article is added and you hit the = button)
        bool PreviousWasAdd = PreviousInput.EntryAdd;
        InputRuleDetails InputDetails = FetchInputRuleDetails(true, false, true);

        // Check if the input is valid before handling it
        if (!InputDetails.Valid)
        {
            return;
        }

        // Handle the input
        // If the input is empty but the amount isn't it indicates that it's a times action
        if (InputDetails.Input == "" && InputDetails.Amount > 0)
        {
            // A confirm with only "[X]n" sets the quantity of the selected line. When the previous
            // input added an article, one is subtracted first. For example, scanning an article
            // and then entering "[X]5" passes 4.
            await UpdateAmountForSelectedRule(InputDetails.Amount - (PreviousWasAdd ? 1 : 0));
        }
        else
        {
            // Handle the input as a barcode
            await HandleBarcode(InputDetails.Input, InputDetails);
        }
    }

    private async Task HandleBarcode(string Barcode, InputRuleDetails Details)
    {
        // Barcode prefixes 263, 266 and 269 are reserved. Every other code is looked up as an
        // article.
        if (Barcode.StartsWith("263"))
        {
            HandleScannedReceipt(Barcode);
        }
        else if (Barcode.StartsWith("266"))
        {
            // Customer
            await CreateWindow<Message>().WithMessage("Customer cards are not supported yet.").ShowDialog(this);
        }
        else if (Barcode.StartsWith("269"))
        {
            await HandleScannedEmployee(Barcode);
        }
        else
        {
            // Add the article into the receipt
            await AddArticleToReceiptFromBarcode(Barcode, Details);
        }
    }

    /// <summary>
    /// Parses the current rule string and constructs a tuple containing all input detail from the input rule field
    /// </summary>
    public InputRuleDetails FetchInputRuleDetails(bool FromConfirm, bool EntryAdd, bool AllowRead)
    {
        InputRuleDetails CurrentInput = new()
        {
            Valid = true,
            Return = false,
            OpenPrice = false,
            AutoAmount = true,
            EntryAdd = EntryAdd,
            Amount = 1,
            PreviousAmount = PreviousInput.Amount,
            Input = ""
        };

        string OriginalInput = InputRule;
        // The input field is cleared before parsing starts. Any input is therefore used up by this
        // call, even when it turns out invalid and nothing is booked.
        ClearInputRule();

        string ReturnInInputRule = "[" + this.FindResource("InputRule_Return")?.ToString() + "]";
        string OpenPriceInInputRule = "[" + this.FindResource("InputRule_OpenPrice")?.ToString() + "]";
        string ReadArticleInInputRule = "[" + this.FindResource("InputRule_ReadArticle")?.ToString() + "]";

        // The marker texts come from localized resources, so the same strings have to be built
        // here as in the Add...ToInputRule methods. If they differ, a marker is not recognised and
        // stays inside Input.
        if (OriginalInput.Contains(ReturnInInputRule))
        {
            CurrentInput.Return = true;
            OriginalInput = OriginalInput.Replace(ReturnInInputRule, "");
        }

        if (OriginalInput.Contains(ReadArticleInInputRule))
        {
            if (!AllowRead)
            {
                CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_ReadNotAllowed").ToString()).ShowDialog(this);
                CurrentInput.Valid = false;
                return CurrentInput;
            }
            
            // Set the read option to true
            CurrentInput.ReadArticle = true;

            // Delete the read article for further parsing
            OriginalInput = OriginalInput.Replace(ReadArticleInInputRule, "");
        }

        if (OriginalInput.Contains(OpenPriceInInputRule))
        {
            CurrentInput.OpenPrice = true;
            OriginalInput = OriginalInput.Replace(OpenPriceInInputRule, "");
        }

        // An input may only start with times when it's confirmed without return or open price
        if (OriginalInput.StartsWith("[X]"))
        {
            // A leading times marker is only valid on a plain confirm. Buttons that parse the
            // input themselves, and input that also carries return or open price, reject it with
            // an alert.
            if (!FromConfirm || CurrentInput.Return || CurrentInput.OpenPrice)
            {
                (CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_Exception").ToString())).ShowDialog(this);
                CurrentInput.Valid = false;
                return CurrentInput;
            }
        }

        // This branch only handles input that starts with the times marker. Substring(3) skips the
        // three characters of "[X]", so "[X]12" gives Amount 12 and leaves Input empty. A manual
        // amount disables AutoAmount.
        if (OriginalInput.StartsWith("[X]") & FromConfirm)
        {
            // input is a number with times, count as adding multiple amounts of the same
            CurrentInput.Amount = int.Parse(OriginalInput.Substring(3));
            CurrentInput.AutoAmount = false;
        }
        else if (OriginalInput.Contains("[X]"))
        {
            // input contains an amount and a barcode/input
            string[] Instructions = OriginalInput.Split("[X]");

            if (Instructions[0].Length > 0)
            {
                CurrentInput.Amount = Instructions[0].ParseInt();
            }

            if (Instructions[1].Length > 0)
            {
                CurrentInput.Input = Instructions[1];
            }

            CurrentInput.AutoAmount = false;
        }
        else
        {
            // input is a barcode/other input
            CurrentInput.Input = OriginalInput;
        }

        // A quantity of zero, such as "0[X]123", is refused. Every caller treats Valid false as
        // "do nothing".
        if (CurrentInput.Amount == 0)
        {
            (CreateWindow<Alert>().WithMessage(this.FindResource("Input_Exception").ToString())).ShowDialog(this);
            CurrentInput.Valid = false;
            return CurrentInput;
        }

        // Only input that passes every check becomes PreviousInput. The = handling in ConfirmInput
        // and the AutoAmount logic of GetAfterActionRuleAmount read it later.
        PreviousInput = CurrentInput;
        return CurrentInput;
    }

    private async Task SystemSettings()
    {
        // True means settings changed. Hardware restarts and the whole interface is rebuilt.
        bool Reconfigured = await CreateWindow<SettingsWindow>().ShowDialog<bool>(this);

        if (Reconfigured)
        {
            HandleHardware();

            Clear();
            Load();
        }
    }

    /// <summary>
    /// Logs out a user by receiving all information from the database and passing this to the gui
    /// </summary>
    private  async Task Logout(bool OpenDrawer)
    {
        // The logged-in state is cleared before the login dialog opens. Closing the application
        // meanwhile leaves no account logged in.
        CurrentState.SetAccountId(0);
        ClearInputRule();

        // Clear the account information on the interface
        FindElement<TextBlock>("CurrentAccount").Text = this.FindResource("Not_Authenticated").ToString();

        // Update the customer display
        Hardware.UpdateCustomerDisplay(this.FindResource("LUI_Closed_Line1").ToString(), this.FindResource("LUI_Closed_Line2").ToString());

        // Update the customer display window
        if (CustomerDisplay != null)
        {
            CustomerDisplay.SetClosed(true);
        }

        if (OpenDrawer)
        {
            // Open the cash drawer
            ICashDrawer CashDrawer = await Hardware.FetchCashDrawer(this);
            if (CashDrawer != null)
            {
                CashDrawer.OpenDrawer(false);

                // Drawers that are also printers need Write to send the queued open command.
                if (CashDrawer is IReceiptPrinter Printer)
                {
                    Printer.Write();
                }
            }
        }

        // Ask for login
        int AccountId = await CreateWindow<LoginWindow>().AllAccounts().ShowDialog<int>(this);

        if (AccountId > 0)
        {
            // Update the currentstate
            Hardware.UpdateCustomerDisplay("", "");

            try
            {
                CurrentState.SetAccountId(AccountId);

                Clear();
                Load();

                await HandleLogin();
            }
            catch (Exception Exception)
            {
                await CreateWindow<Alert>().WithException(Exception).ShowDialog(this);
            }
        }
    }

    private async Task LockScreen()
    {
        // The lock screen is a login window in lock mode. The returned account id is ignored.
        await CreateWindow<LoginWindow>().LockWindow().ShowDialog<int>(this);
    }

    private async Task OpenDrawer(bool FromReceipt)
    {
        try
        {
            ICashDrawer CashDrawer = await Hardware.FetchCashDrawer(this);

            if (CashDrawer != null)
            {
                // Only manual drawer openings are timed and logged here. Openings that belong to a
                // receipt pass true and skip this.
                if (!FromReceipt)
                {
                    var TimeoutEvent = new TaskCompletionSource<bool>();
                    // Wait at most 2000 ms for the drawer-opened event. A result of true means the
                    // timeout won and false means the drawer reported open. TrySetResult lets only
                    // the first of the two count.
                    CancellationTokenSource CancelToken = new(2000);
                    CancelToken.Token.Register(() => TimeoutEvent.TrySetResult(true));

                    Driver DrawerInstance = CashDrawer as Driver;
                    OpenDrawerWindow OpenedWindow = CreateWindow<OpenDrawerWindow>();
                    DateTime DrawerOpened = default;

                    // The opened event is not always triggered. The timeout creates the drawer receipt when it isn't
                    IO_Drivers.DrawerOpenedEventHandler OpenedHandler = null;
                    OpenedHandler = delegate
                    {
                        TimeoutEvent.TrySetResult(false);
                        DrawerOpened = DateTime.Now;

                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            OpenedWindow.ShowDialog(this);
                        });

                        // Each handler unsubscribes itself, so a later drawer opening does not
                        // create another receipt or window.
                        DrawerInstance.DrawerOpened -= OpenedHandler;
                    };

                    // Register the time the drawer was open when it's closed
                    IO_Drivers.DrawerClosedEventHandler ClosedHandler = null;
                    ClosedHandler = delegate
                    {
                        // The recorded open time is rounded up to whole seconds, so 3.2 seconds is
                        // stored as 4.
                        Receipts.CreateDrawerReceipt((int)CheckoutCore.Math.Ceiling((DateTime.Now - DrawerOpened).TotalSeconds));

                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            OpenedWindow.Close();
                            OpenedWindow = null;
                        });

                        DrawerInstance.DrawerClosed -= ClosedHandler;
                    };

                    DrawerInstance.DrawerOpened += OpenedHandler;
                    DrawerInstance.DrawerClosed += ClosedHandler;

                    new Thread(async () =>
                    {
                        // Wait until the drawer opened or the timeout was triggered
                        if (await TimeoutEvent.Task)
                        {
                            // Without an opened event within the timeout, a drawer receipt with 0
                            // seconds is stored and both handlers are removed.
                            Receipts.CreateDrawerReceipt(0);
                            DrawerInstance.DrawerOpened -= OpenedHandler;
                            DrawerInstance.DrawerClosed -= ClosedHandler;
                        }
                    }).Start();
                }

                // The true flag marks this as a drawer opening for a receipt context. Callers with
                // FromReceipt false still set up timing above first.
                CashDrawer.OpenDrawer(true);

                if (CashDrawer is IReceiptPrinter Printer)
                {
                    Printer.Write();
                }
            }
        }
        catch (Exception Exception)
        {
            await CreateWindow<Alert>().WithException(Exception).ShowDialog(this);
        }
    }

    private async Task HandleScannedReceipt(string Barcode)
    {
        // Receipt barcodes have a fixed layout. Characters 3 to 8 hold the id, 9 to 12 the device
        // string, and 13 to 15 the device number. The barcode must therefore be at least 16
        // characters long.
        string DeviceString = Barcode.Substring(9, 4);
        // The device number comes from characters 13 to 15 and is parsed as an integer.
        int Device = Barcode.Substring(13, 3).ParseInt();
        string Id = Barcode.Substring(3, 6);

        // Find out which receipt the Id resembles
        OrdersDAO Receipt = await Receipts.FetchDataset(DeviceString, Device, Id, this);

        if (Receipt == null)
        {
            // No receipt for the specified id's
            return;
        }

        // Only stored receipts in the FINAL state are shown. Open or unnumbered ones report not
        // found.
        if (Receipt.order_receiptNumber == null || Receipt.order_state != "FINAL")
        {
            // For sure not an existing receipt
            CreateWindow<Alert>().WithMessage(this.FindResource("Receipt_NotFound").ToString()).ShowDialog(this);
            return;
        }

        CreateWindow<ReceiptDetailsWindow>().ForReceipt(Receipt).ShowDialog(this);
    }

    private async Task HandleScannedEmployee(string Barcode)
    {
        try
        {
            AccountsDAO Account = Accounts.FetchAccountByBarcode(Barcode);

            // An account id of 0 means no account matches this barcode.
            if (Account.account_accountId == 0)
            {
                // No account for the specified id's
                await CreateWindow<Alert>().WithMessage(this.FindResource("ScannedBarcode_Employee_NotFound").ToString()).ShowDialog(this);
                return;
            }

            // Check if this employee has the correct authorization for the account
            if (!Account.account_levels.Contains("MANAGER"))
            {
                await CreateWindow<Alert>().WithMessage(this.FindResource("ScannedBarcode_Employee_NoManager").ToString()).ShowDialog(this);
                return;
            }

            // Check if this order has already been authorised by a manager
            if (Receipt.GetOrder().order_managerId > 0)
            {
                return;
            }

            // Update the backoffice
            Receipt.SetManager(Account);
        }
        catch (Exception Exception)
        {
            await CreateWindow<Alert>().WithException(Exception).ShowDialog(this);
        }
    }

    /// <summary>
    /// Opens an overlay layer
    /// </summary>
    private void OpenOverlay(int LayerId, bool AutoClose)
    {
        // The overlay's button grids are reset and refilled with the layer's buttons before it is
        // shown.
        POSConfigurationsLayersDAO Layer = POSConfigurations.FetchLayer(LayerId);

        ThemeOverlay.Reset(this, Layer.layer_type);

        foreach (POSConfigurationsButtonsDAO Button in Layer.layer_buttons)
        {
            // Find the grid to draw this on
            ThemeButtonGrid ButtonGrid = ThemeButtonGrid.FindGrid(this, Button.button_element);

            // Handover drawing of the button to the ButtonGrid
            ButtonGrid.AttachButtonProperties(Button.button_positionX, Button.button_positionY, Button);
        }

        ThemeOverlay.OpenOverlay(this, Layer.layer_type, AutoClose);
    }

    private void CloseOverlay(POSConfigurationsButtonsDAO Button)
    {
        // The overlay is found by walking up the parent chain of the pressed button to the nearest
        // ThemeOverlay. If there is none, nothing happens. (The chain starts at the button control
        // carrying this configuration: the configuration itself is no control.)
        StyledElement Element = this.GetVisualDescendants().OfType<ThemeButton>().FirstOrDefault(Control => Control.ButtonProperties == Button);
        while (Element != null)
        {
            if (Element is ThemeOverlay)
            {
                // Overlay found
                ((ThemeOverlay)Element).IsVisible = false;
                return;
            }

            Element = Element.Parent;
        }
    }

    private void ToggleTrainingMode()
    {
        Receipts.ToggleTrainingMode();
        LoadActiveReceipts();

        // Change the ui depending on the training mode option
        Grid MainHeader = FindElement<Grid>("MainHeader");

        if (Receipts.TrainingModeActive)
        {
            MainHeader.Classes.Add("TrainingModeActive");
        }
        else
        {
            MainHeader.Classes.Remove("TrainingModeActive");
        }
    }

    private async void OpenCashKeeperManager()
    {
        // Without a configured CashKeeper terminal the manager window is never opened.
        if (EFTTerminals.FetchEFTTerminals(typeof(IO_Drivers.EFTTerminals.CashKeeper)).Length == 0)
        {
            CreateWindow<Alert>().WithMessage(this.FindResource("EFTTerminal_No_CashKeeper").ToString()).ShowDialog(this);
            return;
        }

        CashKeeper.CKConnection Connection = await Hardware.FetchEFTTerminal(typeof(IO_Drivers.EFTTerminals.CashKeeper), this) as CashKeeper.CKConnection;

        // Open the cashkeeper manager after the connection is active
        if (Connection != null)
        {
            await new CKeeper.GUI.ManageWindow().Initialize(Connection).ShowDialog(this);
        }
    }

    private async Task HandleCustomer()
    {
        if (CheckTotalled())
        {
            // Customers cannot be changed after totalling.
            return;
        }

        SettingsObject CurrentSettings = Settings.FetchSettings();
        // The configuration is fetched fresh here instead of taken from the static field. Its
        // price level is used when the customer changes.
        POSConfigurationsDAO Configuration = POSConfigurations.FetchConfiguration(CurrentSettings.ConfigurationId);

        RelationsDAO Relation = await CreateWindow<RelationWindow>().WithRelation(Receipt.GetOrder().ConvertToRelation()).ShowDialog<RelationsDAO>(this);

        if (Relation != null)
        {
            // The relation window returns id -1 to mean "remove the customer".
            if (Relation.relation_relationId == -1)
            {
                // Remove the relation
                Receipt.RemoveRelation(Configuration.config_pricelevel);
                HandleReceiptUpdate();
            }
            else
            {
                // Select the relation
                LocationDAO Location = CheckoutCore.Location.FetchLocation();
                bool IntracommunityApplied = false;
                // Intracommunity delivery is only offered for customers that are not VAT liable at
                // a location that supports it. Declining books the customer normally.
                if (Relation.relation_vatLiable == "N" && Location.location_intraCommunity == "Y")
                {
                    // Ask if the intracommunity option should be applied
                    IntracommunityApplied = await CreateWindow<Confirm>().WithMessage(this.FindResource("Receipt_ConfirmIntraCommunity").ToString()).ShowDialog<bool>(this);
                }

                Receipt.SetRelation(Relation, Configuration.config_pricelevel, IntracommunityApplied);
                HandleReceiptUpdate();
            }
        }
    }

    private void Pricelevel(int Pricelevel)
    {
        if (CheckTotalled())
        {
            return;
        }

        Receipt.ChangePricelevel(Pricelevel);
        HandleReceiptUpdate();
    }

    private async Task SearchArticle()
    {
        if (CheckTotalled())
        {
            return;
        }

        int ArticleId = await CreateWindow<SearchArticlesWindow>().ShowDialog<int>(this);
        if (ArticleId > 0)
        {
            AddArticleToReceipt(ArticleId, FetchInputRuleDetails(false, true, true), 0);
        }
    }

    /// <summary>
    /// Requests the weight for an article based on the scale connected
    /// </summary>
    /// <param name="Article"></param>
    /// <param name="Pricelevel"></param>
    /// <returns>The chosen weight. This might be 0 the weight is weighted by the scale</returns>
    private async Task<double?> RequestWeightForArticle(ArticlesDAO Article, int Pricelevel)
    {
        // Check if a weight scale is available
        RegisteredWeightScale Scale = await Hardware.FetchWeightScale(Article.article_contentsUnitId, this);

        if (Scale == null)
        {
            return await CreateWindow<ManualWeightWindow>().ForArticle(Article, Pricelevel).ShowDialog<double?>(this);
        }
        else
        {
            // Create an autoweight window that'll handle the process of measuring the weight
            CurrentWeightResponse Result = await CreateWindow<AutoWeightWindow>().Initialize(Article, Pricelevel, Scale).ShowDialog<CurrentWeightResponse>(this);
            // The window closes with null when the scale did not answer within its timeout.
            WeightScaleResponseMessage Message = Result?.Message ?? WeightScaleResponseMessage.Timeout;

            // Only a stable reading is used directly. Any other response message selects a
            // localized text named after that message.
            if (Message == WeightScaleResponseMessage.Success)
            {
                // If the weight has retrieved successfully, return the weight within the eventargs
                return Result.Weight;
            }

            // The process of auto-weighing failed, ask the user what to do
            var AskManual = await CreateWindow<Confirm>()
                .WithMessage(this.FindResource("Weight_AutoFailure_" + Message.ToString()).ToString())
                .WithButtonTexts(this.FindResource("Weight_AutoFailureTryAgain").ToString(), this.FindResource("Weight_AutoFailureManual").ToString())
                .ShowDialog<bool>(this);

            // The first button means "try again", so true restarts the whole scale process
            // recursively. False falls back to the manual weight window.
            if (AskManual)
            {
                // return of whether the user wants to retry, if true we'll loop back into our function to retry the process
                return await RequestWeightForArticle(Article, Pricelevel);
            }
            else
            {
                // The user has chosen to weigh the article manually
                return await CreateWindow<ManualWeightWindow>().ForArticle(Article, Pricelevel).ShowDialog<double?>(this);
            }
        }
    }

    private async Task AddArticleToReceiptFromBarcode(string Barcode, InputRuleDetails Details)
    {
        // Prevent User from adding items after the payment
        if (CheckTotalled())
        {
            return;
        }

        // Find the article the barcode resembles
        ArticlesDAO Article = Articles.LookupBarcode(Barcode);
        double Weight = 0;

        if (Article.article_articleId > 0)
        {
            // Check if this barcode contains the weight
            if (Article.article_type == "WEIGHT")
            {
                // For weight articles the barcode carries the weight in characters 6 to 11, in
                // thousandths. For example, "001250" gives 1.25. A result of 0 makes
                // AddArticleToReceipt ask for the weight instead.
                Weight = Barcode.Substring(6, 6).ParseDouble() / 1000;
            }

            // Pass the values to the AddArticleToReceipt method
            await AddArticleToReceipt(Article.article_articleId, Details, Weight);
        }
        else
        {
            await CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_UnknownArticleBarcode").ToString()).ShowDialog(this);
        }
    }

    private async Task AddArticleToReceipt(int ArticleId, InputRuleDetails Input, double BarcodeWeight)
    {
        // Prevent User from adding items after the payment
        if (CheckTotalled() || !Input.Valid)
        {
            return;
        }

        ArticlesDAO Article = Articles.FetchArticle(ArticleId);
        if (Input.ReadArticle)
        {
            // Open read window
            CreateWindow<ArticleInfoWindow>().WithArticle(Article).ShowDialog(this);
            return;
        }

        // The age check only fires when the article needs a higher age than the receipt already
        // confirmed. After one confirmation the handled age is stored, so articles with the same
        // or lower age limit are not asked about again.
        if (Article.article_requireAge > 0 && Article.article_requireAge > Receipt.GetOrder().order_handledAge)
        {
            // %1 is replaced by the required age and %2 by the date exactly that many years before
            // today, so staff can compare it with a date of birth.
            if (!await CreateWindow<Confirm>().WithMessage(this.FindResource("InputRule_RequireAge").ToString().Replace("%1", Article.article_requireAge.ToString()).Replace("%2", new Moment.Moment().Subtract(Article.article_requireAge, MomentType.Year).ToString("LL"))).ShowDialog<bool>(this))
            {
                return;
            }

            Receipt.SetHandledAge(Article.article_requireAge);
        }

        // Check if we need to ask for the weight
        // Weights should already have been asked when a weight barcode was scanned, so we don't need to do it again
        double Weight = BarcodeWeight;
        // A non-zero BarcodeWeight means the weight came from the scanned barcode, so no scale or
        // manual weight window is opened.
        if (Article.article_type == "WEIGHT" && BarcodeWeight == 0)
        {
            double? Value = await RequestWeightForArticle(Article, Receipt.GetOrder().order_pricelevel ?? 1);
            if (Value == null)
            {
                return;
            }

            Weight = Value.GetValueOrDefault();
        }

        // Check if we may have to collect descriptions
        string[] ExtraDescriptions = Array.Empty<string>();
        if (Article.article_requireDescriptions > 0)
        {
            string[] ReceivedDescriptions = await CreateWindow<DescriptionsWindow>().RequestDescriptions(Article.article_requireDescriptions, Article.article_requireDescriptions).ShowDialog<string[]>(this);
            if (ReceivedDescriptions == null)
            {
                return;
            }

            ExtraDescriptions = ReceivedDescriptions;
        }
        
        // Check if we need to ask for the serial-numbers
        string[] Serials = Array.Empty<string>();
        if (Article.article_requireSerials > 0)
        {
            // Each unit needs its own serials, so the count is multiplied by the quantity. Two
            // serials per article and a quantity of 3 ask for 6 serials. Cancelling the window
            // aborts the whole addition.
            string[] SerialItems = await CreateWindow<SerialsWindow>().RequestSerials(Article.article_requireSerials * Input.Amount, Article.article_requireSerials * Input.Amount).ShowDialog<string[]>(this);
            if (SerialItems == null)
            {
                return;
            }

            Serials = SerialItems;
        }

        // Check if we need to ask the open price
        double ArticlePrice = 0;
        if (Input.OpenPrice)
        {
            // Open a window to request the price
            if (Departments.FetchDepartment(Article.article_departmentId).department_allowOpenprice != "Y")
            {
                await CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_ExceptionOpenPriceForDepartment").ToString()).ShowDialog(this);
                return;
            }

            double? Value = await CreateWindow<OpenPriceWindow>().ForArticle(Article, Receipt.GetOrder().order_pricelevel ?? 1).ShowDialog<double?>(this);

            // We'll only continue if the user doesn't cancel the window 
            if (Value == null)
            {
                return;
            }

            ArticlePrice = Value.GetValueOrDefault();
        }

        // Above we already checked if we need to show some windows like open price or weighing.
        // Now we'll add the item to the receipt and update the receiptlines variable
        OrdersRulesDAO Rule = Receipt.AddArticle(Article, Input.Return ? -Input.Amount : Input.Amount, Weight, ExtraDescriptions, Serials, ArticlePrice);
        HandleReceiptUpdate();

        // Update the customer display
        UpdateCustomerDisplay(Rule);
    }

    private async Task AddGroupBookingToReceipt(int DepartmentId, bool Return)
    {
        InputRuleDetails Input = FetchInputRuleDetails(false, true, false);

        // Check if the input is valid before handling it
        if (!Input.Valid)
        {
            return;
        }

        // Prevent User from adding items after the payment
        if (CheckTotalled())
        {
            return;
        }

        if (Input.OpenPrice)
        {
            await CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_ExceptionOpenPrice").ToString()).ShowDialog(this);
            return;
        }

        DepartmentsDAO Department = Departments.FetchDepartment(DepartmentId);
        double DepartmentAmount = 0;

        // With no digits typed the department price is asked in a window. Otherwise the digits are
        // passed to ParseCents as an integer.
        if (Input.Input == "")
        {
            double? Value = await CreateWindow<OpenPriceWindow>().AsManualPrice(Department.department_description).ShowDialog<double?>(this);

            if (Value == null)
            {
                return;
            }

            DepartmentAmount = Value.GetValueOrDefault();
        }
        else
        {
            DepartmentAmount = Currencies.ParseCents(Input.Input.ParseInt());
        }

        string Description = Department.department_description;
        // Departments can require a manual description. Cancelling that window aborts the booking.
        if (Department.department_posManualDescription == "Y")
        {
            string ReceivedDescription = await CreateWindow<TextRuleWindow>().AsDescription().ShowDialog<string>(this);
            if (ReceivedDescription == null)
            {
                return;
            }

            Description = ReceivedDescription ?? Department.department_description;
        }

        // Check if we may have to collect descriptions
        string[] ExtraDescriptions = Array.Empty<string>();
        if (Department.department_descriptions > 0)
        {
            // Descriptions asked and descriptions required are separate department settings.
            string[] ReceivedDescriptions = await new DescriptionsWindow().RequestDescriptions(Department.department_descriptions, Department.department_descriptionsRequired).ShowDialog<string[]>(this);
            if (ReceivedDescriptions == null)
            {
                return;
            }

            ExtraDescriptions = ReceivedDescriptions;
        }

        string[] SerialItems = Array.Empty<string>();
        if (Department.department_serials > 0)
        {
            // Request serials
            string[] ReceivedSerialItems = await CreateWindow<SerialsWindow>().RequestSerials(Department.department_serials * Input.Amount, Department.department_serialsRequired * Input.Amount).ShowDialog<string[]>(this);
            if (ReceivedSerialItems == null)
            {
                return;
            }

            SerialItems = ReceivedSerialItems;
        }

        OrdersRulesDAO Rule = Receipt.AddDepartment(Department, Description, Input.Return ? -Input.Amount : Input.Amount, DepartmentAmount, ExtraDescriptions, SerialItems);
        HandleReceiptUpdate();

        // Update the customer display
        UpdateCustomerDisplay(Rule);
    }

    private async Task AddTextRuleToReceipt()
    {
        if (CheckTotalled())
        {
            return;
        }

        string ReceivedText = await CreateWindow<TextRuleWindow>().ShowDialog<string>(this);

        if (ReceivedText != null)
        {
            OrdersRulesDAO Rule = Receipt.AddTextRule(ReceivedText);
            HandleReceiptUpdate();

            UpdateCustomerDisplay(Rule);
        }
    }

    private async Task SearchDeposit(bool Return)
    {
        if (CheckTotalled())
        {
            return;
        }

        int DepositId = await CreateWindow<SearchDepositWindow>().ShowDialog<int>(this);
        if (DepositId > 0)
        {
            AddDepositToReceipt(DepositId, Return);
        }
    }

    private void AddDepositToReceipt(int DepositId, bool Return)
    {
        InputRuleDetails Input = FetchInputRuleDetails(false, true, false);

        // Check if the input is valid before handling it
        if (!Input.Valid)
        {
            return;
        }

        // Prevent User from adding items after the payment
        if (CheckTotalled())
        {
            return;
        }


        ArticleDepositsDAO Deposit = ArticleDeposits.FetchDeposit(DepositId);

        OrdersRulesDAO Rule = Receipt.AddDeposit(Deposit, Return ? -Input.Amount : Input.Amount);
        HandleReceiptUpdate();

        // Update the customer display
        UpdateCustomerDisplay(Rule);
    }

    private async Task AddFreeDepositToReceipt(bool Return)
    {
        InputRuleDetails Input = FetchInputRuleDetails(false, true, false);

        // Check if the input is valid before handling it
        if (!Input.Valid)
        {
            return;
        }

        // Prevent User from adding items after the payment
        if (CheckTotalled())
        {
            return;
        }

        double Deposit = 0;
        // Free deposits take their value from typed digits or from a price window. The return flag
        // only changes the window title and the sign of the quantity.
        if (Input.Input == "")
        {
            double? Value = await CreateWindow<OpenPriceWindow>().AsManualPrice(this.FindResource(Return ? "Receipt_FreeDepositReturned" : "Receipt_FreeDepositDelivered").ToString()).ShowDialog<double?>(this);

            if (Value == null)
            {
                return;
            }

            Deposit = Value.GetValueOrDefault();
        }
        else
        {
            Deposit = Currencies.ParseCents(Input.Input.ParseInt());
        }

        OrdersRulesDAO Rule = Receipt.AddFreeDeposit( Return ? -Input.Amount : Input.Amount, this.FindResource("Receipt_Deposit").ToString(), Deposit);
        HandleReceiptUpdate();

        // Update the customer display
        UpdateCustomerDisplay(Rule);
    }

    /// <summary>
    /// Gets the amount available based on the input rule
    /// </summary>
    private int GetAfterActionRuleAmount(InputRuleDetails Input, OrdersRulesDAO Rule, bool KeepLastAmount)
    {
        int Amount = Input.Amount;

        // AutoAmount is true when no times marker was typed. If the selected line is also the last
        // line on the receipt, the quantity of the previous input is reused.
        if (Input.AutoAmount && IsRuleLastReceiptRule(Rule))
        {
            Amount = Input.PreviousAmount;
        }
        else if (Input.Amount == 1 && Input.Input == "")
        {
            Amount = Rule.rule_amount.GetValueOrDefault().ParseInt();
        }
        else if (Input.Amount == 1 && Input.Input != "")
        {
            Amount = Input.Input.ParseInt();
        }

        // Only the discount path stores the result. Later AutoAmount decisions then use the
        // quantity that was discounted.
        if (KeepLastAmount)
        {
            PreviousInput.Amount = Amount;
        }

        return Amount;
    }

    private async Task Correction()
    {
        InputRuleDetails Input = FetchInputRuleDetails(false, false, false);

        // Check if the input is valid before handling it
        if (!Input.Valid)
        {
            return;
        }

        // Get the selected line from the receipt on screen
        if (!ReceiptLines.HasLines() || !ReceiptLines.HasSelection())
        {
            return;
        }

        if (ReceiptLines.HasLines() && ReceiptLines.HasSelection())
        {
            // Check if there are selections
            SelectedReceiptLine Selection = ReceiptLines.GetSelection();

            // A subtotal line can only be corrected before totalling, and a total line only while
            // there are no payments.
            if (Selection.Type == ReceiptLineType.Subtotal && !Receipt.IsTotalled())
            {
                // Handle the correction of the subtotal
                Receipt.CorrectSubtotal();
                HandleReceiptUpdate();
                return;
            }
            else if (Selection.Type == ReceiptLineType.Total && Receipt.HasPayments() == false)
            {
                // Handle the correction of the total
                Receipt.CorrectTotal();
                HandleReceiptUpdate();
                return;
            }
            else if (Selection.Type == ReceiptLineType.Payment)
            {
                // Handle the correction of the payment
                Receipt.CorrectPayment(await GetSelectedReceiptPayment());
                HandleReceiptUpdate();
                return;
            }
        }

        OrdersRulesDAO Rule = await GetSelectedReceiptRule();
        if (Rule == null)
        {
            return;
        }

        // Check again if the receipt is totalled. Only do the correct if it isn't
        if (CheckTotalled())
        {
            return;
        }

        int Amount = GetAfterActionRuleAmount(Input, Rule, false);
        Receipt.CorrectAmount(Rule, Amount);
        HandleReceiptUpdate();

        UpdateCustomerDisplayForCorrection();
    }

    private async Task ManualDiscount(int ReasonId, string DiscountType, double DiscountAmount)
    {
        InputRuleDetails Input = FetchInputRuleDetails(false, false, false);

        // Check if the input is valid before handling it
        if (!Input.Valid)
        {
            return;
        }

        // Prevent User from adding items after the payment
        if (CheckTotalled())
        {
            return;
        }

        // Get the selected line from the receipt on screen
        if (!ReceiptLines.HasLines())
        {
            return;
        }

        OrdersRulesDAO Rule = await GetSelectedReceiptRule();
        if (Rule == null)
        {
            return;
        }

        // Check if the discount is allowed
        if (Rule.rule_type != "ARTICLE" && Rule.rule_type != "DEPARTMENT")
        {
            CreateWindow<Alert>().WithMessage(this.FindResource("ManualDiscount_NotAllowed").ToString()).ShowDialog(this);
            return;
        }

        int Amount = GetAfterActionRuleAmount(Input, Rule, true);

        if (DiscountAmount == 0)
        {
            if (Input.Input != "")
            {
                DiscountAmount = Input.Input.ParseInt();
            }

            if (DiscountType == "AMOUNT")
            {
                // Digits typed for an amount discount are passed to Currencies.ParseCents as an
                // integer, the same way typed prices are handled elsewhere.
                DiscountAmount = Currencies.ParseCents((int)DiscountAmount);
            }

            if (DiscountAmount == 0)
            {
                // Request the amount for the discount
                ManualDiscountWindow DiscountWindow = CreateWindow<ManualDiscountWindow>().Initialize(Rule.rule_departmentId ?? 0, Rule.rule_description, "", Rule.rule_nett ?? 0);

                if (DiscountType == "PERCENTAGE")
                {
                    DiscountWindow.Percentage();
                }
                else
                {
                    DiscountWindow.Amount();
                }

                double? WindowDiscountAmount = await DiscountWindow.ShowDialog<double?>(this);

                if (WindowDiscountAmount == null)
                {
                    return;
                }

                DiscountAmount = WindowDiscountAmount.GetValueOrDefault();
            }
        }

        // For percentage discounts the value is used as a whole number. This string parse gives
        // the integer percentage compared below.
        int DiscountPercentageAmount = DiscountAmount.ToString().ParseInt();

        // Calculate the discount amount (If neccesary)
        if (DiscountType == "AMOUNT")
        {
            // An amount discount is turned into a percentage of the line's nett value for the
            // checks below. 2.50 off a nett of 10.00 gives 25. The cast truncates, so 3.33 off
            // 10.00 gives 33.
            DiscountPercentageAmount = (int)((DiscountAmount / (double)Rule.rule_nett!) * 100);
        }

        // Alert the user that the discount has to be below 100
        if (DiscountType == "PERCENTAGE" && DiscountPercentageAmount > 100)
        {
            CreateWindow<Alert>().WithMessage(this.FindResource("ManualDiscount_Percentage100").ToString()).ShowDialog(this);
            return;
        }
        
        // Alert the user that the discount may not be over 100%
        if (DiscountType == "AMOUNT" && DiscountAmount > Rule.rule_nett!)
        {
            CreateWindow<Alert>().WithMessage(this.FindResource("ManualDiscount_Amount100").ToString()).ShowDialog(this);
            return;
        }

        // Check if the discount is allowed on the department
        DepartmentsDAO Department = Departments.FetchDepartment(Rule.rule_departmentId ?? 0);
        // A department maximum of 0 means no limit. Otherwise a percentage above it is refused,
        // also when the percentage was derived from an amount discount.
        if (DiscountPercentageAmount > Department.department_maxPercentageDiscount && Department.department_maxPercentageDiscount > 0)
        {
            CreateWindow<Alert>().WithMessage(this.FindResource("ManualDiscount_PercentageDepartment").ToString().Replace("%1", Department.department_maxPercentageDiscount.ToString())).ShowDialog(this);
            return;
        }

        Receipt.ManualDiscount(Rule, Amount, ReasonId, DiscountType, DiscountAmount);
        HandleReceiptUpdate();
    }

    private async Task OrderDiscount(int ReasonId, string DiscountType, double DiscountAmount)
    {
        InputRuleDetails Input = FetchInputRuleDetails(false, false, false);

        // Check if the input is valid before handling it
        if (!Input.Valid)
        {
            return;
        }

        // Prevent User from adding items after the payment
        if (CheckTotalled())
        {
            return;
        }

        if (!Receipt.HasRules())
        {
            return;
        }

        OrdersDAO Order = Receipt.GetOrder();
        // Order discounts work on the gross sale total of the order.
        double GrossAmount = Order.order_totals.total_sale ?? 0;

        if (DiscountAmount == 0)
        {
            if (Input.Input != "")
            {
                // Digits typed for an amount are cents, as for a line discount (500 is 5.00); for
                // a percentage they are the percentage.
                DiscountAmount = DiscountType == "AMOUNT" ? Currencies.ParseCents(Input.Input.ParseInt()) : Input.Input.ParseDouble();
            }
            else
            {
                ManualDiscountWindow DiscountWindow = CreateWindow<ManualDiscountWindow>().InitializeForOrderDiscount(GrossAmount);

                if (DiscountType == "PERCENTAGE")
                {
                    DiscountWindow.Percentage();
                }
                else
                {
                    DiscountWindow.Amount();
                }

                double? WindowDiscountAmount = await DiscountWindow.ShowDialog<double?>(this);

                if (WindowDiscountAmount == null)
                {
                    return;
                }

                // The window gives the percentage or the amount in currency units.
                DiscountAmount = WindowDiscountAmount.GetValueOrDefault();
            }
        }

        int DiscountPercentageAmount = DiscountAmount.ToString().ParseInt();

        if (DiscountType == "AMOUNT")
        {
            // The amount as a percentage of the gross total (2.50 off 10.00 gives 25).
            DiscountPercentageAmount = (int)(DiscountAmount / GrossAmount * 100);
        }

        // Alert the user that the discount has to be below 100
        if (DiscountType == "PERCENTAGE" && DiscountPercentageAmount > 100)
        {
            CreateWindow<Alert>().WithMessage(this.FindResource("OrderDiscount_Percentage100").ToString()).ShowDialog(this);
            return;
        }
        
        // Alert the user that the discount may not be over 100%
        if (DiscountType == "AMOUNT" && DiscountAmount > Receipt.GetOrder().order_totals.total_remaining)
        {
            CreateWindow<Alert>().WithMessage(this.FindResource("OrderDiscount_Amount100").ToString()).ShowDialog(this);
            return;
        }

        Receipt.OrderDiscount(ReasonId, DiscountType, DiscountAmount);
        HandleReceiptUpdate();
    }

    private void Subtotal()
    {
        if (CheckTotalled())
        {
            return;
        }

        Receipt.Subtotal();
        HandleReceiptUpdate();
    }

    private void Total()
    {
        Receipt.Total();
        HandleReceiptUpdate();
    }

    private async Task HandlePayment(int MethodId)
    {
        // Get the input rule and check if it's valid for the "return" function
        InputRuleDetails Input = FetchInputRuleDetails(false, false, false);

        // Check if the input is valid before handling it
        if (!Input.Valid)
        {
            return;
        }

        // Payments take a plain amount only. Return, open price and a quantity above 1 are not
        // meaningful here.
        if (Input.Return || Input.OpenPrice || Input.Amount > 1)
        {
            CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_Exception").ToString()).ShowDialog(this);
            return;
        }

        PaymentMethodsDAO Method = PaymentMethods.FetchMethod(MethodId);

        if (Receipt.IsTotalled() == false)
        {
            // A payment method used before totalling only starts a manual EFT transaction. This
            // requires the method to allow it and the receipt to have no lines. The typed digits
            // become the amount.
            if (Method.method_allowTransaction == "Y" && Receipt.HasRules() == false)
            {
                // Check if the input rule is a number
                double ManualAmount = Currencies.ParseCents(Input.Input.ParseInt());
                ManualTransaction(Method, ManualAmount);
            }
            else
            {
                CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_OrderNotTotalled").ToString()).ShowDialog(this);
            }
            
            return;
        }

        // Handle the payment method
        OrdersDAO CurrentOrder = Receipt.GetOrder();

        // Check if the relation allows payment on account
        if (CurrentOrder.order_relationId > 0)
        {
            if (CheckoutCore.Relations.FetchRelation(CurrentOrder.order_relationId ?? 0).relation_paymentOnAccount == "Y")
            {
                if (!await CreateWindow<Confirm>().WithMessage(this.FindResource("Receipt_ConfirmPaymentForRelationOnAccount").ToString()).ShowDialog<bool>(this))
                {
                    return;
                }
            }
        }

        // Check if the method allows negative transactions (ex. a bridge card or account)
        if (CurrentOrder.order_totals.total_remaining < 0)
        {
            if ((Method.method_allowNegativeTransaction ?? "N") != "Y")
            {
                CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_ExceptionPaymentMethodNegativeNotSupported").ToString()).ShowDialog(this);
                return;
            }
        }

        double Amount = Currencies.ParseCents(Input.Input.ParseInt());

        // Get the amount to handle
        double AmountForCurrentOrder = Method.method_roundingApply == "Y" ? Receipt.GetOrder().order_totals.total_remainingRounded.GetValueOrDefault() : Receipt.GetOrder().order_totals.total_remaining.GetValueOrDefault();

        // Check if an eft terminal has to be fetched
        IEFTTerminal Terminal = await Hardware.FetchEFTTerminal(MethodId, CurrentOrder.order_totals.total_remaining < 0, this);

        // When the method has EFT terminals configured but none connected, negative amounts are
        // refused instead of being handled as a plain payment.
        if (Terminal == null && CurrentOrder.order_totals.total_remaining < 0 && EFTTerminals.FetchEFTTerminals(MethodId, false).Length > 0)
        {
            // Inform the user that he/she can't handle negative amounts without connected eft terminal
            CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_ExceptionPaymentAmountNegativeNoTerminal").ToString()).ShowDialog(this);
            return;
        }

        // With a terminal and no amount typed, the full remaining amount is charged, rounded when
        // the method uses rounding.
        if (Terminal != null && Amount == 0)
        {
            Amount = AmountForCurrentOrder;
        }

        // Methods with rounding only accept amounts that are already rounded for their currency.
        // An unrounded amount is refused, not corrected.
        if (Method.method_roundingApply == "Y" && Amount != Currencies.Rounding(Amount, Method.method_currencyId))
        {
            // Inform the user that the amount doesn't match the rounding of the payment method
            CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_ExceptionPaymentAmountRounding").ToString()).ShowDialog(this);
            return;
        }

        // Check if the payment method has a max amount for the transaction costs
        bool MaxAmountReached = false;
        if (Terminal != null && Method.method_costMaxAmount > 0)
        {
            // The transaction-cost cap compares the method maximum with the order total without
            // deposits and removal cost. The total includes or excludes VAT depending on
            // method_costAmountVatType.
            MaxAmountReached = Method.method_costMaxAmount > (((Method.method_costAmountVatType == "EXCLUDE" ? Receipt.GetOrder().order_totals.total_exclude : Receipt.GetOrder().order_totals.total_include) - CurrentOrder.order_totals.total_deposit) - CurrentOrder.order_totals.total_removalCost);
        }
        
        // Calculate the transaction cost
        double TransactionCost = 0;
        // The && binds tighter than ||. Cost applies when the method has no cap, or when the cap
        // condition holds and something remains to be paid. The customer has to accept it or the
        // payment stops.
        if (Terminal != null && (Method.method_costMaxAmount == 0 || MaxAmountReached && CurrentOrder.order_totals.total_remaining > 0))
        {
            TransactionCost = Receipt.CalculateTransactionCost(Method, Amount);

            if (await CreateWindow<Confirm>().WithMessage(this.FindResource("InputRule_PaymentConfirmTransactionCost").ToString().Replace("%1", Currencies.Format(TransactionCost, Method.method_currencyId))).ShowDialog<bool>(this) == false)
            {
                return;
            }
        }

        // Check if the amount is above the maximum for this payment method
        if (Method.method_maxAmount > 0 || Method.method_maxAmountOnTotal == "Y")
        {
            // We have to check this based on if max-amount is applicable on the total or on the payment
            if (Method.method_maxAmountOnTotal == "N" && Amount > Method.method_maxAmount)
            {
                // Max amount is on payment level
                CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_ExceptionPaymentAmountMaxAmount").ToString().Replace("%1", Currencies.Format(Method.method_maxAmount, Method.method_currencyId))).ShowDialog(this);
                return;
            }
            else if (Method.method_maxAmountOnTotal == "Y")
            {
                // On-total limits cap the change: the amount paid minus what is due minus the
                // cost. Paying 50 on 42 due with no cost gives 8 of change, which must not exceed
                // method_maxAmount.
                if (Amount - AmountForCurrentOrder - TransactionCost > Method.method_maxAmount)
                {
                    // Max amount is on total level
                    if (Method.method_maxAmount == 0)
                    {
                        // Do not allow to give a change
                        CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_ExceptionPaymentAmountMaxAmountOnTotalZero").ToString().Replace("%1", Currencies.Format(Method.method_maxAmount, Method.method_currencyId))).ShowDialog(this);
                        return;
                    }
                    
                    // Alert the user that he/she can't pay that amount
                    CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_ExceptionPaymentAmountMaxAmountOnTotal").ToString().Replace("%1", Currencies.Format(Method.method_maxAmount, Method.method_currencyId))).ShowDialog(this);
                    return;
                }
            }
        }

        double RemainingAmount = Method.method_roundingApply == "Y" ? CurrentOrder.order_totals.total_remainingRounded.GetValueOrDefault() : CurrentOrder.order_totals.total_remaining.GetValueOrDefault();

        // Check the amount not to be below 0
        if (Amount > 0 && RemainingAmount < 0)
        {
            // Inform the user that he/she can't handle negative amounts without connected eft terminal
            CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_ExceptionPaymentAmountNegative").ToString()).ShowDialog(this);
            return;
        }

        if (Terminal != null)
        {
            // Check if the amount is not 0
            if (Amount == 0)
            {
                Amount = RemainingAmount;
            }

            if (Amount == 0)
            {
                CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_ExceptionPaymentAmount").ToString()).ShowDialog(this);
                // A terminal never receives a zero amount.
                return;
            }

            // Handle as an EFT Payment
            OrdersRulesDAO TransactionCostRule = Receipt.AddTransactionCostRule(Method, TransactionCost);

            // Update the receipt lines directly to prevent senseless canceling of the optional transactioncost rule
            if (TransactionCostRule.rule_guid != null)
            {
                UpdateReceiptLines();
            }

            // If the amount is the same as the total to pay, we need to add the cost to this amount
            if (Amount >= RemainingAmount && CurrentOrder.order_vatType == "EXCLUDE")
            {
                // Add the vat
                Amount += CurrentOrder.order_totals.total_vat.GetValueOrDefault() - CurrentOrder.order_totals.total_vatRaw.GetValueOrDefault();
            }

            // The terminal is charged the amount plus the cost line's sale value and, unless the
            // order has no VAT, its VAT. The sum is rounded to the order's currency decimals.
            double TransactionAmount = CheckoutCore.Math.Round(Amount + (TransactionCostRule.rule_sale ?? 0) + (CurrentOrder.order_vatType != "NONE" ? (TransactionCostRule.rule_vat ?? 0) : 0), CurrentOrder.order_currencyDecimals.GetValueOrDefault());

            // The window closes with null when the payment is abandoned (cancelled or refused).
            EFTResponseDetails? Result = await CreateEFTTransactionWindow(TransactionAmount, Terminal).ShowDialog<EFTResponseDetails?>(this);
            if (Result != null)
            {
                // The transaction has been handled successful, add it to the receipt
                Receipt.AddPayment(Method, TransactionAmount, TransactionCostRule.rule_guid, true, Result, Receipts.CurrentAccount);
                HandleReceiptUpdate();
            }
            else
            {
                // Transaction failed, remove the rule
                if (TransactionCostRule.rule_guid != null)
                {
                    Receipt.RemoveTransactionCostRule(TransactionCostRule.rule_guid);
                    UpdateReceiptLines();
                }
            }
        }
        else
        {
            // Do a cash payment when the amount isn't set, open a window to ask the amount
            if (Amount == 0 && RemainingAmount > 0)
            {
                double? Value = await CreateWindow<OpenPriceWindow>().ForPaymentMethod(Method).WithAmount(CurrentOrder.order_totals.total_remaining.GetValueOrDefault(), CurrentOrder.order_totals.total_remainingRounded.GetValueOrDefault()).ShowDialog<double?>(this);

                // We'll only continue if the user doesn't cancel the window 
                if (Value == null)
                {
                    return;
                }

                Amount = Value.GetValueOrDefault();
            }

            Receipt.AddPayment(Method, Amount, null, true, null, Receipts.CurrentAccount);
            HandleReceiptUpdate();
        }
    }

    private async Task ReceiptOnAccount()
    {
        if (!Receipt.IsTotalled())
        {
            CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_OrderNotTotalled").ToString()).ShowDialog(this);
            return;
        }

        OrdersDAO CurrentOrder = Receipt.GetOrder();

        // Check if the relation allows payment on account
        if ((CurrentOrder.order_relationId ?? 0) <= 0)
        {
            CreateWindow<Alert>().WithMessage(this.FindResource("Receipt_OnAccountNoRelation").ToString()).ShowDialog(this);
            return;
        }

        if ((CheckoutCore.Relations.FetchRelation(CurrentOrder.order_relationId ?? 0).relation_paymentOnAccount ?? "N") != "Y")
        {
            CreateWindow<Alert>().WithMessage(this.FindResource("Receipt_OnAccountRelationNotOnAccount").ToString()).ShowDialog(this);
            return;
        }

        if (await CreateWindow<Confirm>().WithMessage(this.FindResource("Receipt_ConfirmOnAccount").ToString()).ShowDialog<bool>(this))
        {
            Receipt.OnAccount();
            HandleReceiptUpdate();
        }
    }

    private async Task ManualTransaction(PaymentMethodsDAO Method, double Amount)
    {
        if (Amount == 0)
        {
            // Request the amount for the payment
            double? Value = await CreateWindow<OpenPriceWindow>().ForPaymentMethod(Method).ShowDialog<double?>(this);

            // We'll only continue if the user doesn't cancel the window 
            if (Value == null)
            {
                return;
            }

            Amount = Value.GetValueOrDefault();
        }

        // Send this amount to the EFT terminal
        IEFTTerminal Terminal = await Hardware.FetchEFTTerminal(Method.method_methodId, false, this);

        if (Terminal == null)
        {
            return;
        }

        // Start the EFT window to handle the actual transaction
        EFTResponseDetails? Result = await CreateEFTTransactionWindow(Amount, Terminal).ShowDialog<EFTResponseDetails?>(this);

        if (Result != null)
        {
            Console.WriteLine(Result);

            // Handle the receipt
            OrdersDAO TransactionOrder = Receipts.CreateManualTransactionReceipt(Method, Amount, Result.GetValueOrDefault());

            // Print the receipt and open the drawer
            LastFinishedReceiptNumber = TransactionOrder.order_receiptNumber;
            await HandlePrintLastFinalizedReceipt();

            // Check if the payment allows over payments
            double OverPayedAmount = (Amount - TransactionOrder.order_totals.total_remainingRounded.GetValueOrDefault());
            int DrawerTimeout = await CreateWindow<ReceiptFinishWindow>().ForReceipt(Receipts.LoadReceipt(TransactionOrder.order_receiptNumber)).WithReturnAmount(OverPayedAmount).ShowDialog<int>(this);

            // The finish window returns the drawer time. Only values above 0 are stored.
            if (DrawerTimeout > 0)
            {
                Receipts.UpdateDrawerTime(TransactionOrder.order_receiptNumber, DrawerTimeout);
            }

            Receipts.SyncReceipts();
        }
    }

    public static WindowHelper CreateEFTTransactionWindow(double Amount, IEFTTerminal Terminal)
    {
        // Check if an external window needs to be created
        IEFTTransactionWindow EftWindow = null;
        string CustomWindow = Terminal.CustomWindow();
        // A terminal can name its own window type. Every DLL next to the executable is loaded
        // until one defines that type, and the first match is used. If none matches, the default
        // EFT window is used.
        if (CustomWindow != null)
        {
            // Search through all dlls for this specific name
            foreach (string DllFile in Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "*.dll"))
            {
                // Load the assembly
                Type DllType;
                try
                {
                    DllType = Assembly.LoadFrom(DllFile).GetType(CustomWindow);
                }
                catch (BadImageFormatException)
                {
                    // A native DLL holds no window types
                    continue;
                }

                if (DllType != null)
                {
                    // We found a valid type. Create an instance of this specific file
                    EftWindow = Activator.CreateInstance(DllType) as IEFTTransactionWindow;
                    break;
                }
            }
        }

        if (EftWindow == null)
        {
            EftWindow = CreateWindow<EFTTransactionWindow>();
        }

        EftWindow.Initialize(Amount, Terminal);

        return EftWindow as WindowHelper;
    }

    private async Task UpdateAmountForSelectedRule(int Amount)
    {
        if (Receipt.IsTotalled())
        {
            return;
        }

        if (!ReceiptLines.HasLines())
        {
            return;
        }

        OrdersRulesDAO Rule = await GetSelectedReceiptRule();

        if (Rule == null)
        {
            return;
        }

        // Lines with negative quantities are returns, so the new quantity takes the same sign.
        if (Rule.rule_amount < 0)
        {
            Amount = -Amount;
        }

        int RequiredSerials = 0;
        int SerialFactor = 0;
        switch (Rule.rule_type)
        {
            case "ARTICLE":
                ArticlesDAO Article = Articles.FetchArticle(Rule.rule_articleId ?? 0);
                RequiredSerials = Article.article_requireSerials;
                SerialFactor = Article.article_requireSerials;
                break;
            case "DEPARTMENT":
                DepartmentsDAO Department = Departments.FetchDepartment(Rule.rule_departmentId ?? 0);
                RequiredSerials = Department.department_serials;
                // For departments, serials asked and serials required are separate settings.
                // Articles use one value for both.
                SerialFactor = Department.department_serialsRequired;
                break;
        }

        string[] SerialItems = Array.Empty<string>();
        if (RequiredSerials > 0)
        {
            // Request serials
            string[] ReceivedSerialItems = await CreateWindow<SerialsWindow>().RequestSerials(RequiredSerials * Amount, SerialFactor * Amount).ShowDialog<string[]>(this);
            if (ReceivedSerialItems == null)
            {
                return;
            }

            SerialItems = ReceivedSerialItems;
        }

        Receipt.UpdateRuleAmount(Rule, Amount, SerialItems);
        HandleReceiptUpdate();
    }

    private async Task<OrdersRulesDAO> GetSelectedReceiptRule()
    {
        // Fetch the selected receipt line item
        SelectedReceiptLine Selection = ReceiptLines.GetSelection();
        OrdersRulesDAO Rule = Receipt.GetRule(Selection.RuleGuid);

        if (Rule.rule_guid == null)
        {
            await CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_NoRuleSelected").ToString()).ShowDialog(this);
        }

        return Rule;
    }

    private async Task<OrdersPaymentsDAO> GetSelectedReceiptPayment()
    {
        // Fetch the selected receipt line item
        SelectedReceiptLine Selection = ReceiptLines.GetSelection();
        OrdersPaymentsDAO Payment = Receipt.GetPayment(Selection.PaymentGuid);

        if (Payment.payment_guid == null)
        {
            await CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_NoRuleSelected").ToString()).ShowDialog(this);
        }

        return Payment;
    }

    /// <summary>
    /// Fetch wether a rule is the last receipt rule
    /// </summary>
    private bool IsRuleLastReceiptRule(OrdersRulesDAO Rule)
    {
        // The last line is compared by hash, not by reference. Only the last line of the last
        // order part counts.
        return Receipt.GetOrder().order_parts.Last().part_rules.Last().Hash() == Rule.Hash();
    }

    /// <summary>
    /// Checks if the receipt is totalled. Display a failure (and return true) if it is totalled.
    /// </summary>
    private bool CheckTotalled()
    {
        if (Receipt.IsTotalled())
        {
            CreateWindow<Alert>().WithMessage(this.FindResource("InputRule_OrderTotalled").ToString()).ShowDialog(this);
            return true;
        }

        return false;
    }

    private async Task CancelReceipt()
    {
        // Receipts without lines are never cancelled, so no receipts holding only a subtotal and
        // total are stored.
        if (!Receipt.HasRules())
        {
            // Make sure we don't create receipts with only a subtotal and total (if the client really wants it, it can be made an option. But clients may end up with a lot of those receipts)
            return;
        }

        // Cancelling is blocked once a payment exists.
        if (Receipt.HasPayments())
        {
            await CreateWindow<Alert>().WithMessage(this.FindResource("Receipt_CancelPayments").ToString()).ShowDialog(this);
            return;
        }

        if (await CreateWindow<Confirm>().WithMessage(this.FindResource("Receipt_ConfirmCancel").ToString()).ShowDialog<bool>(this))
        {
            Receipt.Cancel();
            HandleReceiptUpdate();
        }
    }

    private void UpdateCustomerDisplayForCorrection()
    {
        CustomerDisplays.UpdateCustomerDisplay(this.FindResource("Receipt_Correction").ToString(), "", this.FindResource("Receipt_Subtotal").ToString(), Currencies.Format(Receipt.GetOrder().order_totals.total_remaining.GetValueOrDefault()));
    }

    private void UpdateCustomerDisplay(OrdersRulesDAO Rule)
    {
        switch (Rule.rule_type)
        {
            case "DEPOSIT":

                // Show deposit amount on top half
                string FirstLine = Rule.rule_description ?? "";

                // Check if we need to add a minus infront of the amount
                string PriceFormatted = Currencies.Format((Rule.rule_amount < 0 ? -(Rule.rule_deposit) : Rule.rule_deposit) ?? 0);

                CustomerDisplays.UpdateCustomerDisplay(FirstLine, PriceFormatted, this.FindResource("Receipt_Subtotal").ToString(), Currencies.Format(Receipt.GetOrder().order_totals.total_remaining.GetValueOrDefault()));
                break;
            case "TEXT":

                // Show only the text on the top half
                CustomerDisplays.UpdateCustomerDisplay(Rule.rule_description ?? "", "", this.FindResource("Receipt_Subtotal").ToString(), Currencies.Format(Receipt.GetOrder().order_totals.total_remaining.GetValueOrDefault()));
                break;
            default:
                string Line1 = Rule.rule_description ?? "";
                string Amount1 = Currencies.Format(Rule.rule_nett.GetValueOrDefault());

                CustomerDisplays.UpdateCustomerDisplay(Line1, Amount1, this.FindResource("Receipt_Subtotal").ToString(), Currencies.Format(Receipt.GetOrder().order_totals.total_remaining.GetValueOrDefault()));
                break;
        }
    }

    private async Task HandleReceiptUpdate()
    {
        // Get the order after the update
        OrdersDAO CurrentReceipt = Receipt.GetOrder();

        // Save the current state of the database
        Receipts.SaveReceipt(CurrentReceipt.order_receiptNumber, CurrentReceipt);

        // Check if the order was cancelled. This has to be done before checking if the receipt must be completed in general (when the remaining is lower than 0)
        if (CurrentReceipt.order_cancelled == "Y")
        {
            // Invalid the receipt by setting the state
            await FinalizeCurrentReceipt();
            Receipts.SyncReceipts();
            return;
        }

        // Check if the receipt is completed
        if (CurrentReceipt.order_totals.total_remaining <= 0 && CurrentReceipt.order_payments.Count > 0 || CurrentReceipt.order_requestedPaymentMoment == "ONACCOUNT")
        {
            await FinalizeCurrentReceipt();

            // Show a screen for creating a new receipt and display the change
           int DrawerTimeout = await CreateWindow<ReceiptFinishWindow>().ForReceipt(Receipts.LoadReceipt(CurrentReceipt.order_receiptNumber)).WithReturnAmount(CurrentReceipt.order_totals.total_return.GetValueOrDefault()).ShowDialog<int>(this);

            if (DrawerTimeout > 0)
            {
                Receipts.UpdateDrawerTime(CurrentReceipt.order_receiptNumber, DrawerTimeout);
            }

            Receipts.SyncReceipts();
            return;
        }

        // Remove the order discount when no rules are left
        if (!Receipt.HasRules() && Receipt.HasOrderDiscount())
        {
            Receipt.RemoveOrderDiscount();
        }

        // Update the receiptlines element
        UpdateReceiptLines();

        // Update customer display
        if (CustomerDisplay != null)
        {
            CustomerDisplay.DisplayReceipt(Receipt);
        }
    }

    /// <summary>
    /// Finalizes the current receipt
    /// </summary>
    private async Task FinalizeCurrentReceipt()
    {
        // The receipt number is copied before LoadActiveReceipts replaces Receipt. Printing and
        // drawer handling then refer to the finished receipt.
        LastFinishedReceiptNumber = (string)Receipt.GetOrder().order_receiptNumber.Clone();
        Receipts.FinalizeReceipt(LastFinishedReceiptNumber);

        // Print the receipt and open the drawer
        await HandlePrintLastFinalizedReceipt();

        // Start a new one on screen
        LoadActiveReceipts();
    }

    /// <summary>
    /// Handle the last finalized receipt
    /// </summary>
    private async Task HandlePrintLastFinalizedReceipt()
    {
        // Print the receipt
        OrdersDAO PrintOrder = Receipts.LoadReceipt(LastFinishedReceiptNumber);

        // Check if we need to open the drawer and print the receipt or simply print it
        // URP - Bridge cards and accounts
        // Signature receipt - Creditcard
        if (Configuration.config_autoPrintReceipt == "Y" && PrintOrder.order_cancelled != "Y" || PrintOrder.order_requestedPaymentMoment == "ONACCOUNT" || PrintOrder.order_type == "EFTTRANSFER" || PrintOrder.order_signatureRequired == "Y")
        {
            IReceiptPrinter Printer = await Hardware.FetchReceiptPrinter(ReceiptType.Receipt, this);
            ICashDrawer CashDrawer = await Hardware.FetchCashDrawer(this);

            if (PrintOrder.order_signatureRequired == "Y")
            {
                // Send the signature-required receipt to the printer
                if (Printer != null)
                {
                    PrintReceipt(LastFinishedReceiptNumber, Printer, false);
                }

                // The beep runs on its own thread after 250 ms so it does not block the UI thread
                // that shows the message.
                new Thread(() =>
                {
                    Thread.Sleep(250);

                    // Beep 3 times
                    CheckoutCore.Hardware.Implementations.BarcodeScanners.Beep(3);
                }).Start();

                // Display an alert message (actually do this to prevent returning to the start-screen before the beep has been played)
                await CreateWindow<Message>().WithMessage(this.FindResource("Receipt_SignatureRequired").ToString()).ShowDialog(this);

                // Open the cash drawer
                await OpenDrawer(true);
            }
            else if (CashDrawer != null && Printer != null && ((Driver)Printer).Identifier == ((Driver)CashDrawer).Identifier)
            {
                // Print the receipt and open the drawer using the printer
                await PrintReceipt(LastFinishedReceiptNumber, Printer, true);
            }
            else
            {
                // Open the drawer before handling the receipt
                if (CashDrawer != null)
                {
                    CashDrawer.OpenDrawer(true);

                    if (CashDrawer is IReceiptPrinter DrawerWriter)
                    {
                        DrawerWriter.Write();
                    }
                }

                if (Printer != null)
                {
                    // Print the receipt
                    await PrintReceipt(LastFinishedReceiptNumber, Printer, false);
                }
            }
        }
        else
        {
            // Without printing, the drawer still opens. The true argument skips the drawer timing
            // window of OpenDrawer.
            await OpenDrawer(true);
        }
    }

    /// <summary>
    /// Prints the receipt based on the input rule
    /// </summary>
    public async Task PrintReceipt()
    {
        // Handle the rule
        InputRuleDetails Input = FetchInputRuleDetails(false, false, false);
        // Digits in the input are used as the receipt number to print. Without input the last
        // finished receipt is printed.
        if (Input.Input.Length > 0)
        {
            await PrintReceipt(Input.Input);
        }
        else if (LastFinishedReceiptNumber != null)
        {
            await PrintReceipt(LastFinishedReceiptNumber);
        }
    }

    public async Task PrintReceipt(string ReceiptNumber)
    {
        IReceiptPrinter Printer = await Hardware.FetchReceiptPrinter(ReceiptType.Receipt, this);
        PrintReceipt(ReceiptNumber, Printer, false);
    }

    public async Task PrintReceipt(string ReceiptNumber, IReceiptPrinter Printer, bool OpenDrawer)
    {
        // Fetch the details of this receipt from the storage
        new Thread(async () =>
        {
            try
            {
                // The drawer is opened before the receipt is fetched, so a missing receipt does
                // not keep the drawer shut.
                if (OpenDrawer && Printer is ICashDrawer CashDrawer)
                {
                    CashDrawer.OpenDrawer(true);
                }

                OrdersDAO FoundOrder = await Receipts.FetchDataset(ReceiptNumber, this);

                if (FoundOrder == null)
                {
                    // No receipt for the specified id's
                    return;
                }

                if (FoundOrder.order_receiptNumber == null || FoundOrder.order_state != "FINAL")
                {
                    // For sure not an existing receipt
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        CreateWindow<Alert>().WithMessage(this.FindResource("Receipt_NotFound").ToString()).ShowDialog(this);
                    });

                    return;
                }

                // Update the statistics
                Receipts.UpdatePrintReceiptCount(FoundOrder.order_receiptNumber, FoundOrder.order_deviceId ?? 0, FoundOrder.order_timestamp);

                // Update the print count
                FoundOrder.order_receiptPrints = (FoundOrder.order_receiptPrints) == null ? 1 : FoundOrder.order_receiptPrints + 1;

                CheckoutCore.DataHandlers.Dataset Dataset = new(JObject.FromObject(FoundOrder));
                ReceiptParser Parser = new(FoundOrder.order_receiptLayoutId ?? 0, Printer);

                Parser.Parse(Dataset);

                Parser.Print();
            }
            catch (Exception Exception)
            {
                await Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    await CreateWindow<Alert>().WithException(Exception).ShowDialog(this);
                });
            }
        }).Start();
    }

    public void SelectLineOnCustomerDisplay(object Sender, SelectLineRoutedEventArgs Args)
    {
        if (CustomerDisplay != null)
        {
            CustomerDisplay.HandleSelectedReceiptLine(Args.LineDetails, Args.SelectedIndex);
        }
    }

    /// <summary>
    /// Handles the dark/light theme switch
    /// </summary>
    private void ToggleDarkMode(object Sender, PointerPressedEventArgs Args)
    {
        // Either enable or disable the darkmode options
        HandleDarkTheme(!Classes.Contains("Dark"));
    }
}
