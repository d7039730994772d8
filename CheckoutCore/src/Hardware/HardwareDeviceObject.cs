/*
 * Holds the saved settings of one hardware device: its id, its driver's type name, the roles it
 * serves, and connection parameters for serial, USB, TCP, printer and CTEP links. Connections and
 * the category registries read these settings, and AdditionalFields is copied onto the driver by
 * name when the device starts.
 */
using System;
using System.Collections.Generic;
using Database;

namespace CheckoutCore.Hardware
{
	public class HardwareDeviceObject
	{
		/// <summary>
		/// The key under which Connections, BarcodeScanners and CustomerDisplays store this device.
		/// </summary>
		public String DeviceId { get; set; }
		public String DeviceType { get; set; }
		/// <summary>
		/// The full type name that Connections.CreateInstance searches the DLLs for.
		/// </summary>
		public String Driver { get; set; }
		public String Description { get; set; }
		public String DriverLabel { get; set; }
		public String ConnectionType { get; set; }
		/// <summary>
		/// BarcodeScanners uses these three flags to pick scanners by role and to decide whether a
		/// scanner is enabled.
		/// </summary>
		public Boolean ScannerFunctionsArticles { get; set; }
		public Boolean ScannerFunctionsCustomerIdentify { get; set; }
		public Boolean ScannerFunctionsAccountIdentify { get; set; }
		public Boolean ReceiptFunctionsReceipt { get; set; }
		public Boolean ReceiptFunctionsReport { get; set; }
		public Boolean ReceiptFunctionsCashDrawer { get; set; }
		public Boolean DocumentFunctionsInvoice { get; set; }
		public Boolean DocumentFunctionsReport { get; set; }
		public Int32 WeightUnitId { get; set; }
		public Boolean WeightUnitLinked { get; set; }
		public Int32 PaymentMethodId { get; set; }
		public Boolean Share { get; set; }
		public Int32 SharePort { get; set; }
		public String RS232Port { get; set; }
		public Int32 RS232Baudrate { get; set; }
		public Int32 RS232Databits { get; set; }
		public Int32 RS232Stopbits { get; set; }
		public String RS232Parity { get; set; }
		public String USBDevice { get; set; }
		public String TCPHostname { get; set; }
		public Int32 TCPPort { get; set; }
		public String PrintingPrinter { get; set; }
		public String CTEPConnectionType { get; set; }
		public String CTEPRS232Port { get; set; }
		public Int32 CTEPTCPPort { get; set; }
		public Boolean Deleted { get; set; }
		/// <summary>
		/// Starts empty, so a device without extra fields has nothing copied onto its driver.
		/// </summary>
		public Dictionary <String, Object> AdditionalFields { get; set; } = new Dictionary <String, Object> ();

	}
}
