/*
 * Builds the one IO_Tools connection object named by a device's ConnectionType, copying only that
 * kind's settings.
 */
using IO_Tools.ConnectionTypes;

namespace CheckoutCore.Hardware
{
	public partial class Connections
	{
		/// <summary>
		/// The helper connection a device's settings describe; a shared device also opens its share
		/// port.
		/// </summary>
		private static IConnectionType CreateConnectionForDevice(HardwareDeviceObject Device)
		{
			// 0 unless the device is shared; every connection kind receives the same relay port.
			int Relay = Device.Share ? Device.SharePort : 0;

			switch (Device.ConnectionType)
			{
				case "RS232":
					return new RS232 { Port = Device.RS232Port, Baudrate = Device.RS232Baudrate, Databits = Device.RS232Databits, Stopbits = Device.RS232Stopbits, Parity = Device.RS232Parity, TCPRelay = Relay };
				case "TCP":
					return new TCP { Hostname = Device.TCPHostname, Port = Device.TCPPort, TCPRelay = Relay };
				case "USB":
					return new USB { Device = Device.USBDevice, TCPRelay = Relay };
				case "Printing":
					return new Printing { Printer = Device.PrintingPrinter, TCPRelay = Relay };
				case "CTEP":
					// Port is text here: the TCP port number converted to a string, or else the
					// RS232 port name.
					return new CTEP { ConnectionType = Device.CTEPConnectionType, Port = Device.CTEPConnectionType == "TCP" ? Device.CTEPTCPPort.ToString() : Device.CTEPRS232Port, TCPRelay = Relay };
				default:
					// Matching is exact and case-sensitive; a null type also lands here.
					throw new System.Exception("Unknown connection type " + Device.ConnectionType);
			}
		}
	}
}
