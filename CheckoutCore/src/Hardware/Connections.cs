/*
 * Starts and stops the hardware drivers described by HardwareDeviceObject settings, and tracks
 * each driver's run state. For each device, a driver class is found by its full type name in the
 * DLLs beside the executing assembly. The driver is given the device's extra fields and a
 * connection, and is registered with every category registry whose interface it implements. It is
 * then recorded in RegisteredConnections under its DeviceId and started. The driver's StateChange
 * event writes into that record, which GetProcessState reads. Stop undoes the category
 * registrations using the same type tests, stops each driver and drops its record.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Loader;
using System.Reflection;
using System.Threading.Tasks;
using System.IO;
using IO_Drivers;
using IO_Drivers.Interfaces;
using IO_Tools;
using CheckoutCore.Hardware.Implementations;

namespace CheckoutCore.Hardware
{
	public class RegisteredConnection
	{
		public HardwareDeviceObject Device { get; set; }
		public Driver? Driver { get; set; }
		public Process Process { get; set; }
		public SubprocessState State { get; set; }
		public string LastErrorMessage { get; set; }
	}

	public partial class Connections
	{
		static Dictionary<String, RegisteredConnection> RegisteredConnections = new Dictionary<string, RegisteredConnection>();

		/// <summary>
		/// Devices start one after another: each driver's Start is awaited before the next driver
		/// is created.
		/// </summary>
		public static async Task Start(List<HardwareDeviceObject> Devices)
		{
			foreach (HardwareDeviceObject Device in Devices)
			{
				await StartDevice (Device);
			}
		}

		private static async Task StartDevice (HardwareDeviceObject Device)
		{
			Driver Driver = CreateDriverInstance(Device);
			
			// Each AdditionalFields entry is copied onto the driver by name before the connection
			// is set and before Start runs.
			foreach (String FieldName in Device.AdditionalFields.Keys)
			{
				Driver.SetDriverFieldValue (FieldName, Device.AdditionalFields [FieldName]);
			}

			Driver.Connection = CreateConnectionForDevice (Device);
			Driver.StateChange += (object Sender, ProcessStateChangedEventArgs Args) =>
			{
				HandleProcessState(Device.DeviceId, Args.State, Args.Message);
			};

			// The record is added before Start so that HandleProcessState, which looks the id up
			// with the indexer, finds it once the driver reports states. If a DeviceId is
			// duplicated, TryAdd keeps the earlier record.
			RegisteredConnections.TryAdd(Device.DeviceId, new RegisteredConnection
			{
				Device = Device,
				Driver = Driver,
				Process = Driver,
				State = SubprocessState.NotRunning,
				LastErrorMessage = ""
			});

			await Driver.Start ();
		}

		/// <summary>
		/// Loads each DLL in the executing assembly's directory and asks it for a type with the
		/// given full name. The first match is created with its parameterless constructor. Files
		/// that throw are skipped, and the cast yields null when the found type is not a Driver.
		/// The method throws only when no file has the type.
		/// </summary>
		public static Driver? CreateInstance(String Driver)
		{
			foreach (String Filename in Directory.GetFiles(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "*.dll"))
			{
				try
				{
					Type? DriverType = Assembly.LoadFrom(Filename).GetType(Driver);

					if (DriverType != null)
					{
						return Activator.CreateInstance(DriverType) as Driver;
					}

				} catch (Exception ex)
				{

				}

			}

			throw new Exception("Requested driver was not found");
		}

		private static void HandleProcessState(string DeviceId, SubprocessState State, String Message)
		{
			// The indexer requires the device to be in RegisteredConnections. LastErrorMessage is
			// overwritten on every state change with whatever message arrives.
			RegisteredConnections[DeviceId].State = State;
			RegisteredConnections[DeviceId].LastErrorMessage = Message;

			Console.WriteLine("{3} - State for device {0} has changed to {1} with reason: {2}", DeviceId, State, Message, DateTime.Now);
		}

		/// <summary>
		/// The type tests are independent, so a driver that implements several interfaces joins
		/// several registries; for example, one that is both IBarcodeScanner and IWeightScale lands
		/// in both.
		/// </summary>
		private static Driver CreateDriverInstance(HardwareDeviceObject Device)
		{
			Driver? Driver = CreateInstance(Device.Driver);

			if (Driver is IBarcodeScanner)
			{
				BarcodeScanners.RegisterBarcodeScanner(Device, Driver);
			}
			// A receipt printer's drawer is registered by ReceiptPrinters when its settings say so.
			if (Driver is ICashDrawer && Driver is not IReceiptPrinter)
			{
				CashDrawers.RegisterCashDrawer(Device, Driver);
			}
			if (Driver is ICustomerDisplay)
			{
				CustomerDisplays.RegisterCustomerDisplay(Device, Driver);
			}
			if (Driver is IEFTTerminal)
			{
				EFTTerminals.RegisterEFTTerminal(Device, Driver);
			}
			if (Driver is IReceiptPrinter)
			{
				ReceiptPrinters.RegisterReceiptPrinter(Device, Driver);
			}
			if (Driver is IStickerPrinter)
			{
				StickerPrinters.RegisterStickerPrinter(Device, Driver);
			}
			if (Driver is IDocumentPrinter)
			{
				// DocumentPrinters takes the concrete DocumentPrinter class, so the driver must
				// derive from it for this cast to succeed.
				DocumentPrinters.RegisterDocumentPrinter(Device, (DocumentPrinter)Driver);
			}
			if (Driver is IWeightScale)
			{
				WeightScales.RegisterWeightScale(Device, Driver);
			}

			return Driver;
		}

		/// <summary>
		/// Each unregister call is guarded by the same test used in CreateDriverInstance, so a
		/// device leaves exactly the registries it joined.
		/// </summary>
		public static void Stop()
		{
			foreach (String DeviceId in RegisteredConnections.Keys)
			{
				RegisteredConnection Conn = RegisteredConnections[DeviceId];

				if (Conn.Driver is IBarcodeScanner)
				{
					BarcodeScanners.UnregisterBarcodeScanner(Conn.Device);
				}
				if (Conn.Driver is ICashDrawer && Conn.Driver is not IReceiptPrinter)
				{
					CashDrawers.UnregisterCashDrawer(Conn.Device);
				}
				if (Conn.Driver is ICustomerDisplay)
				{
					CustomerDisplays.UnregisterCustomerDisplay(Conn.Device);
				}
				if (Conn.Driver is IEFTTerminal)
				{
					EFTTerminals.UnregisterEFTTerminal(Conn.Device);
				}
				if (Conn.Driver is IReceiptPrinter)
				{
					ReceiptPrinters.UnregisterReceiptPrinter(Conn.Device);
				}
				if (Conn.Driver is IStickerPrinter)
				{
					StickerPrinters.UnregisterStickerPrinter(Conn.Device);
				}
				if (Conn.Driver is IDocumentPrinter)
				{
					DocumentPrinters.UnregisterDocumentPrinter(Conn.Device);
				}
				if (Conn.Driver is IWeightScale)
				{
					WeightScales.UnregisterWeightScale(Conn.Device);
				}

				RegisteredConnections[DeviceId].Process.Stop();
				try
				{
					RegisteredConnections.Remove(DeviceId);
				} catch (Exception ex)
				{
					
				}
			}

		}

		public static SubprocessState GetProcessState (HardwareDeviceObject Device)
		{
			return GetProcessState(Device.DeviceId);
		}

		public static SubprocessState GetProcessState (String DeviceId)
		{
			if (RegisteredConnections.ContainsKey (DeviceId))
			{
				return RegisteredConnections[DeviceId].State;
			}

			// Devices never registered report NotRunning rather than throwing.
			return SubprocessState.NotRunning;
		}
	}
}
