/*
 * Keeps a registry of customer display drivers by DeviceId and sends the same text to all of them.
 * The four-argument update fits a label and an amount into each display's line width. It
 * right-aligns the amount and cuts the label short with "..." when it does not fit.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using IO_Drivers;

namespace CheckoutCore.Hardware.Implementations
{
	public class RegisteredCustomerDisplay
	{
		public HardwareDeviceObject Device;
		public Driver Display;

		public IO_Drivers.Interfaces.ICustomerDisplay GetDisplay()
		{
			return (IO_Drivers.Interfaces.ICustomerDisplay) Display;
		}
	}

	public class CustomerDisplays
	{
		private static Dictionary<String, RegisteredCustomerDisplay> RegisteredCustomerDisplays = new Dictionary<string, RegisteredCustomerDisplay>();

		public static void RegisterCustomerDisplay (HardwareDeviceObject Device, Driver Display)
		{
			RegisteredCustomerDisplays.TryAdd(Device.DeviceId, new RegisteredCustomerDisplay { Device = Device, Display = Display });
		}

		/// <summary>
		/// The indexer lookup requires the device to be registered.
		/// </summary>
		public static void UnregisterCustomerDisplay (HardwareDeviceObject Device)
		{
			RegisteredCustomerDisplay Display = RegisteredCustomerDisplays[Device.DeviceId];

			try
			{
				RegisteredCustomerDisplays.Remove(Device.DeviceId);
			} catch (Exception ex)
			{
				
			}
		}
		
		public static RegisteredCustomerDisplay[] FetchCustomerDisplays()
		{
			return RegisteredCustomerDisplays.Values.ToArray();
		}

		public static void UpdateCustomerDisplay (String Line1, String Line2)
		{
			// Iterates over a snapshot array of the registered displays.
			foreach (RegisteredCustomerDisplay Display in RegisteredCustomerDisplays.Values.ToArray()) {
				Display.GetDisplay().Update(Line1, Line2);
			}
		}

		/**
		 * <summary>Displays a text and an amount, where the last characters of the amount should always be displayed.</summary>
		 * */
		public static void UpdateCustomerDisplay (String Line1, String Amount1, String Line2, String Amount2)
		{
			// A non-empty amount gets two leading spaces to separate it from the label; an empty
			// amount leaves the whole line to the label.
			if (Amount1.Length > 0)
			{
				Amount1 = "  " + Amount1;
			}

			if (Amount2.Length > 0)
			{
				Amount2 = "  " + Amount2;
			}

			foreach (RegisteredCustomerDisplay Display in RegisteredCustomerDisplays.Values.ToArray ())
			{
				IO_Drivers.Interfaces.ICustomerDisplay CustomerDisplay = Display.GetDisplay ();

				var Line1Width = CustomerDisplay.GetLineWidth();
				// Example: with a width of 20 and Amount1 "12.50", the padded amount takes 7
				// characters, leaving 13 for the label. "Chocolate bar" fits exactly, while
				// "Chocolate bar large" becomes "Chocolate ...", giving a 20-character line.
				int NameColumnWidth = Line1Width - Amount1.Length;

				string Text1 = (Line1.Length <= NameColumnWidth) ? Line1.PadRight(NameColumnWidth, ' ') : Line1.Substring(0, NameColumnWidth - 3) + "...";

				// Both lines use the same width from GetLineWidth.
				var Line2Width = CustomerDisplay.GetLineWidth();
				int NameColumn2Width = Line2Width - Amount2.Length;

				string Text2 = (Line2.Length <= NameColumn2Width) ? Line2.PadRight(NameColumn2Width, ' ') : Line2.Substring(0, NameColumn2Width - 3) + "...";

				Display.GetDisplay().Update(Text1 + Amount1, Text2 + Amount2);
			}
		}

	}
}
