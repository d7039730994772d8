/*
 * Static entry points for the checkout hardware. Scanner enabling and disabling are forwarded
 * straight to BarcodeScanners, and customer display updates to CustomerDisplays. Each Fetch method
 * resolves one device of a kind in the same way: it asks its registry for compatible entries and
 * returns null when there are none. With exactly one entry it returns that entry without asking.
 * Otherwise it shows a HardwareSelectWindow over the given parent and matches the returned
 * DeviceId back to a registered entry, throwing when nothing matches. FetchStickerPrinter is the
 * one instance method, so it needs a Hardware object to call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AvaloniaTools;
using CheckoutCore.Hardware;
using CheckoutCore.Hardware.Implementations;
using IO_Drivers.Interfaces;

namespace Frontoffice
{
    public class Hardware : WindowHelper
    {
        /// <summary>
        /// Shows the device list as a modal dialog over Parent and returns the string the window
        /// closes with. Callers compare that string with each candidate's Device.DeviceId.
        /// </summary>
        private static async Task<string> ChooseDevice(HardwareDeviceObject[] Devices, WindowHelper Parent)
        {
            GUI.HardwareSelectWindow HwSelectScreen = WindowHelper.CreateWindow<GUI.HardwareSelectWindow>()
                .WithDeviceList(Devices);
            
            return await HwSelectScreen.ShowDialog<string>(Parent);
        }

        public static void EnableScanner(params ScanType[] Types)
        {
            BarcodeScanners.EnableScanner(Types);
        }

        public static void DisableScanner(params ScanType[] Types)
        {
            BarcodeScanners.DisableScanner(Types);
        }

        /// <summary>
        /// Candidates are the receipt printers compatible with Type. Example: with two compatible
        /// printers the user sees both, picks one, and that entry's GetPrinter result is returned;
        /// with exactly one, no window is shown.
        /// </summary>
        public static async Task<IReceiptPrinter?> FetchReceiptPrinter(ReceiptType Type, WindowHelper Parent)
        {
            RegisteredReceiptPrinter[] CompatiblePrinters = ReceiptPrinters.FetchReceiptPrinters(Type);
            if (CompatiblePrinters.Length == 0)
            {
                return null;
            }
            if (CompatiblePrinters.Length == 1)
            {
                return CompatiblePrinters.First().GetPrinter();
            }
            // Only the Device descriptors go to the selection window; the registered entries are
            // kept so the chosen id can be turned back into a printer.
            HardwareDeviceObject[] Devices = new HardwareDeviceObject[CompatiblePrinters.Length];
            for (int I = 0; I < CompatiblePrinters.Length; I++)
            {
                Devices[I] = CompatiblePrinters[I].Device;
            }

            string ChosenPrinter = await ChooseDevice(Devices, Parent);
            // The first printer whose DeviceId equals the chosen string wins, so duplicate ids
            // resolve to the earlier entry.
            foreach (RegisteredReceiptPrinter Printer in CompatiblePrinters)
            {
                if (Printer.Device.DeviceId == ChosenPrinter)
                {
                    return Printer.GetPrinter();
                }
            }
            // Reached when the window returns an id that no candidate has.
            throw new Exception("Chosen printer was not found.");
        }

        /// <summary>
        /// Takes no filter, so every registered sticker printer is a candidate; the selection path
        /// is the same as for receipt printers.
        /// </summary>
        public async Task<IStickerPrinter?> FetchStickerPrinter(WindowHelper Parent)
        {
            RegisteredStickerPrinter[] CompatiblePrinters = StickerPrinters.FetchStickerPrinters();
            if (CompatiblePrinters.Length == 0)
            {
                return null;
            }
            if (CompatiblePrinters.Length == 1)
            {
                return CompatiblePrinters.First().GetPrinter();
            }
            HardwareDeviceObject[] Devices = new HardwareDeviceObject[CompatiblePrinters.Length];
            for (int I = 0; I < CompatiblePrinters.Length; I++)
            {
                Devices[I] = CompatiblePrinters[I].Device;
            }

            string ChosenPrinter = await ChooseDevice(Devices, Parent);
            foreach (RegisteredStickerPrinter Printer in CompatiblePrinters)
            {
                if (Printer.Device.DeviceId == ChosenPrinter)
                {
                    return Printer.GetPrinter();
                }
            }
            throw new Exception("Chosen printer was not found.");
        }

        /// <summary>
        /// Scales are filtered by UnitId. Unlike the printer methods, this returns the registered
        /// entry itself rather than calling a getter on it.
        /// </summary>
        public static async Task<RegisteredWeightScale?> FetchWeightScale(int UnitId, WindowHelper Parent)
        {
            RegisteredWeightScale[] Scales = WeightScales.FetchWeightScales(UnitId);
            if (Scales.Length == 0)
            {
                return null;
            }
            if (Scales.Length == 1)
            {
                return Scales.First();
            }
            HardwareDeviceObject[] Devices = new HardwareDeviceObject[Scales.Length];
            for (int I = 0; I < Scales.Length; I++)
            {
                Devices[I] = Scales[I].Device;
            }

            string ChosenPrinter = await ChooseDevice(Devices, Parent);
            foreach (RegisteredWeightScale Scale in Scales)
            {
                if (Scale.Device.DeviceId == ChosenPrinter)
                {
                    return Scale;
                }
            }
            throw new Exception("Chosen scale was not found.");
        }

        /// <summary>
        /// Drawers are not filtered, so every registered drawer is a candidate; GetDrawer on the
        /// chosen entry supplies the result.
        /// </summary>
        public static async Task<ICashDrawer?> FetchCashDrawer(WindowHelper Parent)
        {
            RegisteredCashDrawer[] Drawers = CashDrawers.FetchCashDrawers();
            if (Drawers.Length == 0)
            {
                return null;
            }
            if (Drawers.Length == 1)
            {
                return Drawers.First().GetDrawer();
            }
            HardwareDeviceObject[] Devices = new HardwareDeviceObject[Drawers.Length];
            for (int I = 0; I < Drawers.Length; I++)
            {
                Devices[I] = Drawers[I].Device;
            }

            string ChosenDrawer = await ChooseDevice(Devices, Parent);
            foreach (RegisteredCashDrawer Drawer in Drawers)
            {
                if (Drawer.Device.DeviceId == ChosenDrawer)
                {
                    return Drawer.GetDrawer();
                }
            }
            throw new Exception("Chosen drawer was not found.");
        }

        /// <summary>
        /// Same selection path, for document printers compatible with Type.
        /// </summary>
        public static async Task<IDocumentPrinter?> FetchDocumentPrinter(DocumentType Type, WindowHelper Parent)
        {
            RegisteredDocumentPrinter[] CompatiblePrinters = DocumentPrinters.FetchDocumentPrinters(Type);
            if (CompatiblePrinters.Length == 0)
            {
                return null;
            }
            if (CompatiblePrinters.Length == 1)
            {
                return CompatiblePrinters.First().GetPrinter();
            }
            HardwareDeviceObject[] Devices = new HardwareDeviceObject[CompatiblePrinters.Length];
            for (int I = 0; I < CompatiblePrinters.Length; I++)
            {
                Devices[I] = CompatiblePrinters[I].Device;
            }

            string ChosenPrinter = await ChooseDevice(Devices, Parent);
            foreach (RegisteredDocumentPrinter Printer in CompatiblePrinters)
            {
                if (Printer.Device.DeviceId == ChosenPrinter)
                {
                    return Printer.GetPrinter();
                }
            }
            throw new Exception("Chosen printer was not found.");
        }

        /// <summary>
        /// Candidates come from EFTTerminals filtered by PaymentId and by the NegativeTransaction
        /// flag; GetTerminal on the chosen entry supplies the result.
        /// </summary>
        public static async Task<IEFTTerminal?> FetchEFTTerminal(int PaymentId, bool NegativeTransaction, WindowHelper Parent)
        {
            RegisteredEFTTerminal[] Terminals = EFTTerminals.FetchEFTTerminals(PaymentId, NegativeTransaction);
            if (Terminals.Length == 0)
            {
                return null;
            }
            if (Terminals.Length == 1)
            {
                return Terminals.First().GetTerminal();
            }
            HardwareDeviceObject[] Devices = new HardwareDeviceObject[Terminals.Length];
            for (int I = 0; I < Terminals.Length; I++)
            {
                Devices[I] = Terminals[I].Device;
            }
            string ChosenTerminal = await ChooseDevice(Devices, Parent);
            foreach (RegisteredEFTTerminal Terminal in Terminals)
            {
                if (Terminal.Device.DeviceId == ChosenTerminal)
                {
                    return Terminal.GetTerminal();
                }
            }
            throw new Exception("Chosen terminal was not found.");
        }

        /// <summary>
        /// Overload that filters terminals by ConnectionType instead of by payment; the selection
        /// path is otherwise identical.
        /// </summary>
        public static async Task<IEFTTerminal?> FetchEFTTerminal(Type ConnectionType, WindowHelper Parent)
        {
            RegisteredEFTTerminal[] Terminals = EFTTerminals.FetchEFTTerminals(ConnectionType);
            if (Terminals.Length == 0)
            {
                return null;
            }
            if (Terminals.Length == 1)
            {
                return Terminals.First().GetTerminal();
            }
            HardwareDeviceObject[] Devices = new HardwareDeviceObject[Terminals.Length];
            for (int I = 0; I < Terminals.Length; I++)
            {
                Devices[I] = Terminals[I].Device;
            }
            string ChosenTerminal = await ChooseDevice(Devices, Parent);
            foreach (RegisteredEFTTerminal Terminal in Terminals)
            {
                if (Terminal.Device.DeviceId == ChosenTerminal)
                {
                    return Terminal.GetTerminal();
                }
            }
            throw new Exception("Chosen terminal was not found.");
        }

        /// <summary>
        /// Two-line text update forwarded unchanged to CustomerDisplays.
        /// </summary>
        public static void UpdateCustomerDisplay(string Line1, string Line2)
        {
            CustomerDisplays.UpdateCustomerDisplay(Line1, Line2);
        }

        /// <summary>
        /// Variant that passes an amount alongside each of the two lines.
        /// </summary>
        public static void UpdateCustomerDisplay(string Line1, string Amount1, string Line2, string Amount2)
        {
            CustomerDisplays.UpdateCustomerDisplay(Line1, Amount1, Line2, Amount2);
        }
    }
}
