/*
 * Keeps a process-wide registry of receipt printer drivers keyed by DeviceId and mirrors cash
 * drawer capability into CashDrawers. A printer whose driver implements ICashDrawer and whose
 * device has ReceiptFunctionsCashDrawer set is also registered there on registration, and it is
 * unregistered there first on removal. The fetch methods return array snapshots filtered by the
 * receipt or report flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IO_Drivers;
using IO_Drivers.Interfaces;

namespace CheckoutCore.Hardware.Implementations
{
    public class RegisteredReceiptPrinter
    {
        public HardwareDeviceObject Device;
        public Driver Printer;

        public IReceiptPrinter GetPrinter()
        {
            return (IReceiptPrinter)Printer;
        }
    }

    public class ReceiptPrinters
    {

        private static Dictionary<String, RegisteredReceiptPrinter> RegisteredReceiptPrinters = new Dictionary<string, RegisteredReceiptPrinter>();

        public static void RegisterReceiptPrinter(HardwareDeviceObject Device, Driver Printer)
        {
            RegisteredReceiptPrinters.TryAdd(Device.DeviceId, new RegisteredReceiptPrinter() { Device = Device, Printer = Printer, });
            // This check runs whether or not TryAdd added the entry, so a repeated DeviceId still
            // reaches CashDrawers.RegisterCashDrawer.
            if (Printer is ICashDrawer && Device.ReceiptFunctionsCashDrawer)
            {
                CashDrawers.RegisterCashDrawer(Device, Printer);
            }
        }

        public static void UnregisterReceiptPrinter(HardwareDeviceObject Device)
        {
            // The ICashDrawer test uses the stored driver, not a passed one. The indexer throws
            // KeyNotFoundException for an unregistered device, so in that case neither the drawer
            // nor the printer is removed.
            if(RegisteredReceiptPrinters[Device.DeviceId].Printer is ICashDrawer && Device.ReceiptFunctionsCashDrawer)
            {
                CashDrawers.UnregisterCashDrawer(Device);
            }
            try
            {
                RegisteredReceiptPrinters.Remove(Device.DeviceId);
            }
            catch (Exception)
            {

            }
        }

        public static RegisteredReceiptPrinter[] FetchReceiptPrinters()
        {
            return RegisteredReceiptPrinters.Values.ToArray();
        }
        public static RegisteredReceiptPrinter[] FetchReceiptPrinters(ReceiptType Type)
        {
            switch (Type)
            {
                case ReceiptType.Receipt:
                    return RegisteredReceiptPrinters.Values.Where(Printer => Printer.Device.ReceiptFunctionsReceipt).ToArray();
                case ReceiptType.Report:
                    return RegisteredReceiptPrinters.Values.Where(Printer => Printer.Device.ReceiptFunctionsReport).ToArray();
                default:
                    throw new Exception("Unknown receipt type was requested");
            }
        }

    }
}
