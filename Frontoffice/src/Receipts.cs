using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using AvaloniaTools;
using CheckoutCore.DAO;
using Frontoffice.GUI;
using IO_Drivers.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform;
using Platform.GUI;
using Platform.GUI.Messages;

namespace Frontoffice
{
    /// <summary>
    /// The till's receipt store, in the Receipts folder of the application's data folder: one
    /// file per receipt (&lt;number&gt;.json), the open receipt slots (Receipts.json, in training
    /// mode Training.json) and the finished receipts the platform has not received yet
    /// (Unsynced.json). Receipts are numbered 1, 2, ... per device; training receipts T1, T2, ...
    /// stay on the till.
    /// </summary>
    public static class Receipts
    {
        static readonly object StoreLock = new object();
        static readonly SemaphoreSlim SyncLock = new SemaphoreSlim(1, 1);

        /// <summary>The cashier who is logged in; set by the main window.</summary>
        public static AccountsDAO CurrentAccount { get; set; } = new AccountsDAO();

        /// <summary>Training receipts have their own slots and are never synced; off at every start.</summary>
        public static bool TrainingModeActive { get; private set; }

        static string StoreFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppDomain.CurrentDomain.FriendlyName, "Receipts");
        }

        static string StoreFile(string Name)
        {
            return Path.Combine(StoreFolder(), Name + ".json");
        }

        static T Read<T>(string Name) where T : new()
        {
            return File.Exists(StoreFile(Name)) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(StoreFile(Name))) ?? new T() : new T();
        }

        static void Write(string Name, object Content)
        {
            SafeFileWrite.SafeFileWrite.WriteAllText(StoreFile(Name), JsonConvert.SerializeObject(Content));
        }

        static string InfoName()
        {
            return TrainingModeActive ? "Training" : "Receipts";
        }

        public static void ToggleTrainingMode()
        {
            TrainingModeActive = !TrainingModeActive;
        }

        /// <summary>
        /// The open receipts and the one on screen. There is always at least one: when none is
        /// open a new receipt is created.
        /// </summary>
        public static ReceiptsInfo FetchActiveReceipts()
        {
            lock (StoreLock)
            {
                ReceiptsInfo Info = Read<ReceiptsInfo>(InfoName());
                if (Info.ActiveReceipts.Count == 0)
                {
                    CreateReceipt();
                    Info = Read<ReceiptsInfo>(InfoName());
                }
                if (Info.SelectedReceipt == null || !Info.ActiveReceipts.Contains(Info.SelectedReceipt))
                {
                    Info.SelectedReceipt = Info.ActiveReceipts.Last();
                    Write(InfoName(), Info);
                }
                return Info;
            }
        }

        /// <summary>Opens a new receipt in a new slot and puts it on screen.</summary>
        public static void CreateReceipt()
        {
            lock (StoreLock)
            {
                ReceiptsInfo Info = Read<ReceiptsInfo>(InfoName());
                string Number = NewReceipt(Info);
                Info.ActiveReceipts.Add(Number);
                Info.SelectedReceipt = Number;
                Write(InfoName(), Info);
            }
        }

        /// <summary>
        /// Numbers and stores a new, prepared receipt: device, cashier, sale zone and the POS
        /// configuration's price level and receipt layout are filled in.
        /// </summary>
        static string NewReceipt(ReceiptsInfo Info)
        {
            Info.LastReceiptNo++;
            string Number = (TrainingModeActive ? "T" : "") + Info.LastReceiptNo;
            Write(InfoName(), Info);

            SettingsObject CurrentSettings = Settings.FetchSettings();
            SaveReceipt(Number, new OrdersDAO
            {
                order_receiptNumber = Number,
                order_state = "OPEN",
                order_training = TrainingModeActive ? "Y" : "N",
                order_deviceId = PlatformAPI.DeviceId(),
                order_deviceDescription = CurrentSettings.DeviceDescription,
                order_saleZoneId = CurrentSettings.SaleZoneId,
                order_accountId = CurrentAccount.account_accountId,
                order_account = CurrentAccount.account_display,
                order_pricelevel = MainWindow.Configuration?.config_pricelevel ?? 1,
                order_receiptLayoutId = MainWindow.Configuration?.config_receiptDesignId ?? 0,
                order_receiptStartTimestamp = Now(),
                order_relationType = "ANONYMOUS",
            });
            new Receipt(Number).PrepareReceipt().Save();
            return Number;
        }

        static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static void SetActiveReceipt(string ReceiptNumber)
        {
            lock (StoreLock)
            {
                ReceiptsInfo Info = Read<ReceiptsInfo>(InfoName());
                Info.SelectedReceipt = ReceiptNumber;
                Write(InfoName(), Info);
            }
        }

        /// <summary>A receipt of this till; an unknown number gives an empty order.</summary>
        public static OrdersDAO LoadReceipt(string ReceiptNumber)
        {
            lock (StoreLock)
            {
                return Read<OrdersDAO>(ReceiptNumber);
            }
        }

        public static void SaveReceipt(string ReceiptNumber, OrdersDAO Order)
        {
            lock (StoreLock)
            {
                Write(ReceiptNumber, Order);
            }
        }

        /// <summary>
        /// Closes the receipt: it leaves its slot, gets its final timestamp and waits for the next
        /// sync (training receipts stay on the till).
        /// </summary>
        public static void FinalizeReceipt(string ReceiptNumber)
        {
            lock (StoreLock)
            {
                OrdersDAO Order = Read<OrdersDAO>(ReceiptNumber);
                Order.order_state = "FINAL";
                Order.order_timestamp = Now();
                Order.order_receiptBarcode = ReceiptBarcode(ReceiptNumber);
                // A receipt opened before anyone logged in gets the cashier who closes it.
                if ((Order.order_accountId ?? 0) == 0)
                {
                    Order.order_accountId = CurrentAccount.account_accountId;
                    Order.order_account = CurrentAccount.account_display;
                }
                Write(ReceiptNumber, Order);

                foreach (string Name in new[] { "Receipts", "Training" })
                {
                    ReceiptsInfo Info = Read<ReceiptsInfo>(Name);
                    if (Info.ActiveReceipts.Remove(ReceiptNumber))
                    {
                        Write(Name, Info);
                    }
                }
                MarkUnsynced(Order);
            }
        }

        static void MarkUnsynced(OrdersDAO Order)
        {
            List<string> Unsynced = Read<List<string>>("Unsynced");
            if (Order.order_training != "Y" && Order.order_state == "FINAL" && !Unsynced.Contains(Order.order_receiptNumber))
            {
                Unsynced.Add(Order.order_receiptNumber);
                Write("Unsynced", Unsynced);
            }
        }

        /// <summary>Records how long the drawer was open for a finished receipt.</summary>
        public static void UpdateDrawerTime(string ReceiptNumber, int Seconds)
        {
            lock (StoreLock)
            {
                OrdersDAO Order = Read<OrdersDAO>(ReceiptNumber);
                Order.order_drawerTime = Seconds;
                Write(ReceiptNumber, Order);
                MarkUnsynced(Order);
            }
        }

        /// <summary>A drawer opened without a sale is kept as a receipt of type DRAWER.</summary>
        public static void CreateDrawerReceipt(int Seconds)
        {
            lock (StoreLock)
            {
                ReceiptsInfo Info = Read<ReceiptsInfo>(InfoName());
                string Number = NewReceipt(Info);
                OrdersDAO Order = Read<OrdersDAO>(Number);
                Order.order_type = "DRAWER";
                Order.order_drawerTime = Seconds;
                Write(Number, Order);
                FinalizeReceipt(Number);
            }
        }

        /// <summary>
        /// A finished receipt for a card payment made without a sale (the payment method's
        /// manual transaction), of type EFTTRANSFER. Returns the receipt as it stood before the
        /// payment: the till gives back what the payment is over its remaining.
        /// </summary>
        public static OrdersDAO CreateManualTransactionReceipt(PaymentMethodsDAO Method, double Amount, EFTResponseDetails Details)
        {
            lock (StoreLock)
            {
                ReceiptsInfo Info = Read<ReceiptsInfo>(InfoName());
                string Number = NewReceipt(Info);
                OrdersDAO Unpaid = Read<OrdersDAO>(Number);
                Receipt Transaction = new Receipt(Number);
                Transaction.AddPayment(Method, Amount, null, true, Details, CurrentAccount);
                OrdersDAO Order = Transaction.GetOrder();
                Order.order_type = "EFTTRANSFER";
                Write(Number, Order);
                FinalizeReceipt(Number);
                return Unpaid;
            }
        }

        /// <summary>Drops the open receipts (the platform asked for it); finished ones stay.</summary>
        public static void Reset()
        {
            lock (StoreLock)
            {
                foreach (string Name in new[] { "Receipts", "Training" })
                {
                    ReceiptsInfo Info = Read<ReceiptsInfo>(Name);
                    foreach (string Number in Info.ActiveReceipts)
                    {
                        File.Delete(StoreFile(Number));
                    }
                    Info.ActiveReceipts.Clear();
                    Info.SelectedReceipt = null;
                    Write(Name, Info);
                }
            }
        }

        /// <summary>
        /// Sends the finished receipts the platform has not received (or whose drawer time, print
        /// count or customer changed since) and keeps the order id it gives each. A failure leaves
        /// them for the next sync.
        /// </summary>
        public static async Task SyncReceipts()
        {
            try
            {
                await Sync();
            }
            catch (Exception Exception)
            {
                Console.WriteLine("Receipts not synced: " + Exception.Message);
            }
        }

        /// <summary>As SyncReceipts; with ShowErrors a failure is shown over the parent window.</summary>
        public static async Task SyncReceipts(bool ShowErrors, WindowHelper Parent)
        {
            try
            {
                await Sync();
            }
            catch (Exception Exception)
            {
                if (!ShowErrors)
                {
                    return;
                }
                await Dispatcher.UIThread.InvokeAsync(() => WindowHelper.CreateWindow<Alert>().WithException(Exception).ShowDialog(Parent));
            }
        }

        static async Task Sync()
        {
            await SyncLock.WaitAsync();
            try
            {
                List<string> Numbers;
                JArray Orders = new JArray();
                lock (StoreLock)
                {
                    Numbers = Read<List<string>>("Unsynced");
                    foreach (string Number in Numbers)
                    {
                        Orders.Add(JObject.FromObject(Read<OrdersDAO>(Number)));
                    }
                }
                if (Numbers.Count == 0)
                {
                    return;
                }

                JArray Stored = await PlatformAPI.Request("syncReceipts", new APIParameters { Orders }, 60);

                lock (StoreLock)
                {
                    // A receipt changed while this sync ran stays listed for the next one.
                    List<string> Unsynced = Read<List<string>>("Unsynced");
                    foreach (JToken Item in Stored)
                    {
                        string Number = (string)Item["order_receiptNumber"];
                        OrdersDAO Order = Read<OrdersDAO>(Number);
                        if (JToken.DeepEquals(JObject.FromObject(Order), Orders[Numbers.IndexOf(Number)]))
                        {
                            Unsynced.Remove(Number);
                        }
                        Order.order_orderId = (int)Item["order_orderId"];
                        Write(Number, Order);
                    }
                    Write("Unsynced", Unsynced);
                }
            }
            finally
            {
                SyncLock.Release();
            }
        }

        /// <summary>A finished receipt of this till, or null.</summary>
        static OrdersDAO? LocalReceipt(string ReceiptNumber, int DeviceId)
        {
            if (DeviceId != PlatformAPI.DeviceId() || !File.Exists(StoreFile(ReceiptNumber)))
            {
                return null;
            }
            OrdersDAO Order = LoadReceipt(ReceiptNumber);
            return Order.order_state == "FINAL" ? Order : null;
        }

        /// <summary>
        /// The receipt barcode, read back by MainWindow.HandleScannedReceipt: 263, the day of
        /// the receipt (yyMMdd), its number (4 digits) and the device (3 digits).
        /// </summary>
        static string ReceiptBarcode(string Number)
        {
            return "263" + DateTime.Now.ToString("yyMMdd") + Number.PadLeft(4, '0') + PlatformAPI.DeviceId().ToString().PadLeft(3, '0');
        }

        /// <summary>
        /// True when the timestamp asked for is the receipt's own, or its day in the barcode's
        /// yyMMdd form; none asked matches any.
        /// </summary>
        static bool TimestampMatches(string? Timestamp, string? Asked)
        {
            if (Asked == null)
            {
                return true;
            }
            return Asked.Length == 6 ? Timestamp != null && DateTime.Parse(Timestamp).ToString("yyMMdd") == Asked : Timestamp == Asked;
        }

        /// <summary>A receipt of this till by its number.</summary>
        public static async Task<OrdersDAO?> FetchDataset(string ReceiptNumber, WindowHelper Parent)
        {
            return await FetchDataset(ReceiptNumber, PlatformAPI.DeviceId(), null, Parent);
        }

        /// <summary>
        /// A receipt of any till by number, device and timestamp (a receipt barcode gives a
        /// zero-padded number and the day only): this till's own store first, else the platform.
        /// </summary>
        public static async Task<OrdersDAO?> FetchDataset(string ReceiptNumber, int DeviceId, string Timestamp, WindowHelper Parent)
        {
            ReceiptNumber = ReceiptNumber.TrimStart('0');
            OrdersDAO? Local = LocalReceipt(ReceiptNumber, DeviceId);
            if (Local != null && TimestampMatches(Local.order_timestamp, Timestamp))
            {
                return Local;
            }
            return await FetchFromPlatform(new APIParameters { ReceiptNumber, DeviceId, Timestamp }, Parent);
        }

        /// <summary>Asks the platform while a wait window shows; null when it has no such receipt or fails.</summary>
        static async Task<OrdersDAO?> FetchFromPlatform(APIParameters Parameters, WindowHelper Parent)
        {
            JToken Response = await Dispatcher.UIThread.InvokeAsync(() => WindowHelper.CreateWindow<AwaitAPIWindow>()
                .WithRequest("fetchReceipt", Parameters, 30)
                .ShowDialog<JToken>(Parent));
            return Response == null || Response.Type != JTokenType.Object ? null : Response.ToObject<OrdersDAO>();
        }

        /// <summary>Counts a reprint: in the own store (synced later), else at the platform.</summary>
        public static void UpdatePrintReceiptCount(string ReceiptNumber, int DeviceId, string Timestamp)
        {
            lock (StoreLock)
            {
                OrdersDAO? Order = LocalReceipt(ReceiptNumber, DeviceId);
                if (Order != null)
                {
                    Order.order_receiptPrints = (Order.order_receiptPrints ?? 0) + 1;
                    Write(ReceiptNumber, Order);
                    MarkUnsynced(Order);
                    return;
                }
            }
            Task.Run(async () =>
            {
                try
                {
                    await PlatformAPI.Request("updatePrintReceiptCount", new APIParameters { ReceiptNumber, DeviceId, Timestamp }, 30);
                }
                catch (Exception Exception)
                {
                    Console.WriteLine("Print count not updated: " + Exception.Message);
                }
            });
        }

        /// <summary>Puts the customer on a finished receipt: in the own store (synced later), else at the platform.</summary>
        public static async Task UpdateReceiptWithCustomerInformation(string ReceiptNumber, int DeviceId, string Timestamp, RelationsDAO Relation, WindowHelper Parent)
        {
            lock (StoreLock)
            {
                OrdersDAO? Order = LocalReceipt(ReceiptNumber, DeviceId);
                if (Order != null)
                {
                    Order.FillWithRelation(Relation);
                    Write(ReceiptNumber, Order);
                    MarkUnsynced(Order);
                    return;
                }
            }
            await WindowHelper.CreateWindow<AwaitAPIWindow>()
                .WithRequest("updateReceiptWithCustomerInformation", new APIParameters { ReceiptNumber, DeviceId, Timestamp, JObject.FromObject(Relation) }, 30)
                .ShowDialog<JToken>(Parent);
        }
    }
}
