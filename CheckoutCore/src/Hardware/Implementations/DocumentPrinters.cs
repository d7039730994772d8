/*
 * Keeps a process-wide registry of document printers keyed by DeviceId, pairing each
 * HardwareDeviceObject with its DocumentPrinter. Devices enter and leave through the register and
 * unregister methods. The fetch methods return array snapshots of the registry, optionally
 * filtered by the device's invoice or report flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IO_Drivers;

namespace CheckoutCore.Hardware.Implementations
{
    public class DocumentPrinters
    {

        private static Dictionary<String, RegisteredDocumentPrinter> RegisteredDocumentPrinters = new Dictionary<string, RegisteredDocumentPrinter>();

        public static void RegisterDocumentPrinter(HardwareDeviceObject Device, DocumentPrinter Printer)
        {
            // TryAdd keeps the first entry for a DeviceId, so registering the same id again is
            // ignored without error.
            RegisteredDocumentPrinters.TryAdd(Device.DeviceId, new RegisteredDocumentPrinter() { Device = Device, Printer = Printer, });
        }

        public static void UnregisterDocumentPrinter(HardwareDeviceObject Device)
        {
            // The indexer throws KeyNotFoundException for a device that was never registered,
            // before the try block is reached.
            RegisteredDocumentPrinter Printer = RegisteredDocumentPrinters[Device.DeviceId];

            try
            {
                RegisteredDocumentPrinters.Remove(Device.DeviceId);
            }
            catch (Exception)
            {

            }
        }



        public static RegisteredDocumentPrinter[] FetchDocumentPrinters()
        {
            return RegisteredDocumentPrinters.Values.ToArray();
        }
        public static RegisteredDocumentPrinter[] FetchDocumentPrinters(DocumentType Type)
        {
            switch (Type)
            {
                case DocumentType.Invoice:
                    return RegisteredDocumentPrinters.Values.Where(Printer => Printer.Device.DocumentFunctionsInvoice).ToArray();
                case DocumentType.Report:
                    return RegisteredDocumentPrinters.Values.Where(Printer => Printer.Device.DocumentFunctionsReport).ToArray();
                default:
                    throw new Exception("Unknown receipt type was requested");
            }
        }

    }
}
