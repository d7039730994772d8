/*
 * Pairs a device's settings with its DocumentPrinter driver; GetPrinter returns that driver
 * through its IDocumentPrinter interface.
 */
using IO_Drivers;

namespace CheckoutCore.Hardware.Implementations
{
	public class RegisteredDocumentPrinter
	{
		public HardwareDeviceObject Device;
		public DocumentPrinter Printer;

		public IO_Drivers.Interfaces.IDocumentPrinter GetPrinter()
		{
			return (IO_Drivers.Interfaces.IDocumentPrinter) Printer;
		}
	}
}
