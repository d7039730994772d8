/*
 * Keeps a registry of barcode scanner drivers by DeviceId, together with a shared set of enabled
 * scan types. EnableScanner and DisableScanner change that set and then switch every scanner on or
 * off to match. Each driver's scans pass through ProcessScannedBarcode, which classifies the code,
 * checks it against the device's roles and the enabled set, and re-raises accepted scans on the
 * static BarcodeScanned event.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using IO_Drivers;

namespace CheckoutCore.Hardware.Implementations
{
	public class RegisteredBarcodeScanner
	{
		public HardwareDeviceObject Device;
		public Driver Scanner;
		/// <summary>
		/// Kept so that UnregisterBarcodeScanner can detach the same delegate that was attached.
		/// </summary>
		public IO_Drivers.BarcodeScannedEventHandler Handler;

		public IO_Drivers.Interfaces.IBarcodeScanner GetScanner()
		{
			return (IO_Drivers.Interfaces.IBarcodeScanner) Scanner;
		}
	}

	public class BarcodeScannedEventArgs : EventArgs
	{
		public ScanType Type;
		public IO_Drivers.BarcodeType BarcodeType;
		public HardwareDeviceObject Device;
		public String Barcode = "";
	}

	public class BarcodeScanners
	{
		private static Dictionary<String, RegisteredBarcodeScanner> RegisteredBarcodeScanners = new Dictionary<string, RegisteredBarcodeScanner>();

		/// <summary>
		/// The scan types currently switched on, shared by all scanners; each type is held at most
		/// once.
		/// </summary>
		private static List<ScanType> EnabledTypes = new List<ScanType>();
		public static event BarcodeScannedEventHandler BarcodeScanned;

		public static void RegisterBarcodeScanner(HardwareDeviceObject Device, Driver Scanner)
		{
			// The lambda captures Device, so each scan is checked against the role flags of the
			// device that read it.
			IO_Drivers.BarcodeScannedEventHandler Handler = (object Sender, IO_Drivers.BarcodeScannedEventArgs Args) =>
			{
				ProcessScannedBarcode(Sender, Device, Args);
			};
			Scanner.BarcodeScanned += Handler;

			RegisteredBarcodeScanners.TryAdd(Device.DeviceId, new RegisteredBarcodeScanner {
				Device = Device,
				Scanner = Scanner,
				Handler = Handler
			});
		}

		/// <summary>
		/// The device must be registered, because the indexer lookup runs outside the try.
		/// </summary>
		public static void UnregisterBarcodeScanner (HardwareDeviceObject Device)
		{
			RegisteredBarcodeScanners[Device.DeviceId].Scanner.BarcodeScanned -= RegisteredBarcodeScanners[Device.DeviceId].Handler;

			try
			{
				RegisteredBarcodeScanners.Remove(Device.DeviceId);
			} catch (Exception ex)
			{
				
			}
		}

		public static RegisteredBarcodeScanner[] FetchBarcodeScanners()
		{
			return RegisteredBarcodeScanners.Values.ToArray();
		}

		/// <summary>
		/// Returns the scanners whose device has the flag for the requested role; a value outside
		/// the three cases throws.
		/// </summary>
		public static RegisteredBarcodeScanner[] FetchBarcodeScanners (ScanType Type)
		{
			switch (Type)
			{
				case ScanType.Article:
					return RegisteredBarcodeScanners.Values.Where(Scanner => Scanner.Device.ScannerFunctionsArticles == true).ToArray();
				case ScanType.CustomerIdentify:
					return RegisteredBarcodeScanners.Values.Where(Scanner => Scanner.Device.ScannerFunctionsCustomerIdentify == true).ToArray();
				case ScanType.AccountIdentify:
					return RegisteredBarcodeScanners.Values.Where(Scanner => Scanner.Device.ScannerFunctionsAccountIdentify == true).ToArray();
				default:
					throw new Exception("Unknown receipt type was requested");
			}
		}

		/// <summary>
		/// Adds only the types not yet present, so repeating a type changes nothing, and then
		/// pushes the new state to every scanner.
		/// </summary>
		public static void EnableScanner (params ScanType[] Types)
		{
			foreach (ScanType Type in Types)
			{
				if (!EnabledTypes.Contains(Type))
				{
					EnabledTypes.Add(Type);
				}
			}

			SendEnableDisableCommand();
		}

		public static void Beep ()
		{
			Beep (Times: 1);
		}

		public static void Beep (int Times)
		{
			Beep (Times: Times, Delay: 250);
		}

		/// <summary>
		/// A count of 1 beeps inline on the calling thread. Any other count starts one thread per
		/// scanner that beeps and then sleeps Delay milliseconds, so a count of 3 with a delay of
		/// 250 beeps at about 0, 250 and 500 ms. A count of zero or less starts a thread that never
		/// beeps.
		/// </summary>
		public static void Beep (int Times, int Delay)
		{
			foreach (RegisteredBarcodeScanner Scanner in RegisteredBarcodeScanners.Values)
			{
				if (Times == 1)
				{
					Scanner.GetScanner().Beep();
					continue;
				}

				// Declared inside the loop, so each thread counts down its own copy.
				int Remaining = Times;
				new System.Threading.Thread(()=> {
					while (Remaining > 0)
					{
						Scanner.GetScanner().Beep();
						Remaining--;
						System.Threading.Thread.Sleep(Delay);
					}
				}).Start();

			}
		}

		public static void DisableScanner (params ScanType[] Types)
		{
			foreach (ScanType Type in Types)
			{
				if (EnabledTypes.Contains(Type))
				{
					EnabledTypes.Remove(Type);
				}
			}

			SendEnableDisableCommand();
		}

		private static void SendEnableDisableCommand()
		{
			foreach (String Key in RegisteredBarcodeScanners.Keys)
			{
				RegisteredBarcodeScanner Scanner = RegisteredBarcodeScanners[Key];

				// A scanner is enabled when at least one of its roles is enabled; for example, a
				// scanner set only for articles stays disabled while only CustomerIdentify is on.
				Boolean Enable = (Scanner.Device.ScannerFunctionsArticles && EnabledTypes.Contains(ScanType.Article)) || (Scanner.Device.ScannerFunctionsCustomerIdentify && EnabledTypes.Contains(ScanType.CustomerIdentify)) || (Scanner.Device.ScannerFunctionsAccountIdentify && EnabledTypes.Contains(ScanType.AccountIdentify));

				IO_Drivers.Interfaces.IBarcodeScanner Barcode = (IO_Drivers.Interfaces.IBarcodeScanner) Scanner.Scanner;

				if (Enable)
				{
					Barcode.EnableScanner ();
				} else
				{
					Barcode.DisableScanner ();
				}

			}
		}

		/// <summary>
		/// Codes starting with 266 are classed as CustomerIdentify, those starting with 269 as
		/// AccountIdentify, and all others as Article.
		/// </summary>
		private static void ProcessScannedBarcode(Object Sender, HardwareDeviceObject Device, IO_Drivers.BarcodeScannedEventArgs Args)
		{
			ScanType Type = ScanType.Article;

			if (Args.Barcode.StartsWith("266"))
			{
				Type = ScanType.CustomerIdentify;
			}
			else if (Args.Barcode.StartsWith("269"))
			{
				Type = ScanType.AccountIdentify;
			}

			// A scanner stays enabled while any of its roles is on, so it can still read codes of
			// a disabled class; these checks drop such scans before they reach subscribers.
			if (Type.Equals(ScanType.Article) && (!Device.ScannerFunctionsArticles || !EnabledTypes.Contains(ScanType.Article)))
			{
				return;
			} else if (Type.Equals(ScanType.CustomerIdentify) && (!Device.ScannerFunctionsCustomerIdentify || !EnabledTypes.Contains(ScanType.CustomerIdentify)))
			{
				return;
			} else if (Type.Equals(ScanType.AccountIdentify) && (!Device.ScannerFunctionsAccountIdentify || !EnabledTypes.Contains(ScanType.AccountIdentify)))
			{
				return;
			}

			BarcodeScanned?.Invoke(Sender, new BarcodeScannedEventArgs
			{
				Type = Type, Device = Device, BarcodeType = Args.Type, Barcode = Args.Barcode
			});
		}
	}
}
