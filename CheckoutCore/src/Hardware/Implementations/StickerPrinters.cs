/*
 * Keeps a process-wide registry of sticker printer drivers keyed by device id, pairing each device
 * record with its driver and casting that driver to IStickerPrinter only when GetPrinter is
 * called. Register adds an entry, unregister removes it by the same id, and fetch returns every
 * current entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IO_Drivers;
using IO_Drivers.Interfaces;

namespace CheckoutCore.Hardware.Implementations
{
    public class RegisteredStickerPrinter
    {
        public HardwareDeviceObject Device { get; set; }
        public Driver Printer { get; set; }

        /// <summary>
        /// Throws InvalidCastException if the driver is not an IStickerPrinter.
        /// </summary>
        public IStickerPrinter GetPrinter()
        {
            return (IStickerPrinter)Printer;
        }
    }

    public class StickerPrinters
    {

        /// <summary>
        /// Static and shared by all callers; Dictionary is not thread-safe, so concurrent register
        /// and unregister calls need outside locking.
        /// </summary>
        private static Dictionary<String, RegisteredStickerPrinter> RegisteredStickerPrinters = new Dictionary<string, RegisteredStickerPrinter>();

        /// <summary>
        /// A repeated DeviceId keeps the first printer registered.
        /// </summary>
        public static void RegisterStickerPrinter(HardwareDeviceObject Device, Driver Printer)
        {
            RegisteredStickerPrinters.TryAdd(Device.DeviceId, new RegisteredStickerPrinter() { Device = Device, Printer = Printer, });
        }

        public static void UnregisterStickerPrinter(HardwareDeviceObject Device)
        {
            // An unknown DeviceId throws here, before the try block.
            RegisteredStickerPrinter Printer = RegisteredStickerPrinters[Device.DeviceId];

            try
            {
                RegisteredStickerPrinters.Remove(Device.DeviceId);
            }
            catch (Exception)
            {

            }
        }

        public static RegisteredStickerPrinter[] FetchStickerPrinters()
        {
            // ToArray copies the current values, so later registrations or removals do not change
            // an array already returned.
            return RegisteredStickerPrinters.Values.ToArray();
        }

    }
}
