/*
 * Keeps a static registry of cash drawer drivers keyed by DeviceId and re-raises each driver's
 * opened and closed events as DrawerOpened and DrawerClosed, with the configured device carried in
 * DrawerEventArgs. Registration stores the attached delegates in the entry so UnregisterCashDrawer
 * can detach exactly those before removing it. Unregistering an id that was never registered
 * throws from the dictionary indexer.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using IO_Drivers;

namespace CheckoutCore.Hardware.Implementations
{
	public class RegisteredCashDrawer
	{
		public HardwareDeviceObject Device;
		public Driver Drawer;
		/// <summary>
		/// Held so the very same delegate instance can be removed later; a fresh lambda would not
		/// match and would stay attached.
		/// </summary>
		public IO_Drivers.DrawerOpenedEventHandler Opened;
		public IO_Drivers.DrawerClosedEventHandler Closed;

		public IO_Drivers.Interfaces.ICashDrawer GetDrawer()
		{
			return (IO_Drivers.Interfaces.ICashDrawer)Drawer;
		}

	}

	public class DrawerEventArgs : EventArgs
	{
		public HardwareDeviceObject Device;
	}

	public class CashDrawers
	{
		private static Dictionary<String, RegisteredCashDrawer> RegisteredCashDrawers = new Dictionary<String, RegisteredCashDrawer>();

		public static event DrawerOpenedEventHandler DrawerOpened;
		public static event DrawerClosedEventHandler DrawerClosed;

		public static void RegisterCashDrawer (HardwareDeviceObject Device, Driver Drawer)
		{
			// Only the first drawer per DeviceId is kept, yet the event handlers below are
			// attached for every call; the kept entry holds its handlers to detach them.
			RegisteredCashDrawer Registered = new RegisteredCashDrawer { Device = Device, Drawer = Drawer };
			RegisteredCashDrawers.TryAdd(Device.DeviceId, Registered);

			// The assignment's value is the stored lambda, so the delegate subscribed and the one
			// kept in the entry are one object.
			Drawer.DrawerOpened += Registered.Opened = (Object Sender, EventArgs Args) => {
				HandleDrawerOpened(Sender, Device, Args);
			};
			Drawer.DrawerClosed += Registered.Closed = (Object Sender, EventArgs Args) => {
				HandleDrawerClosed(Sender, Device, Args);
			};
		}

		public static void UnregisterCashDrawer (HardwareDeviceObject Device)
		{
			RegisteredCashDrawer Drawer = RegisteredCashDrawers[Device.DeviceId];

			if (Drawer.Drawer != null)
			{
				Drawer.Drawer.DrawerOpened -= Drawer.Opened;
				Drawer.Drawer.DrawerClosed -= Drawer.Closed;
			}

			try
			{
				RegisteredCashDrawers.Remove(Device.DeviceId);
			} catch (Exception ex)
			{
				
			}
		}
		
		/// <summary>
		/// Returns a new array, so callers can iterate it while drawers are registered or removed.
		/// </summary>
		public static RegisteredCashDrawer[] FetchCashDrawers()
		{
			return RegisteredCashDrawers.Values.ToArray();
		}

		/// <summary>
		/// Forwards the driver event together with the device the drawer belongs to.
		/// </summary>
		private static void HandleDrawerOpened(Object Sender, HardwareDeviceObject Device, EventArgs Args)
		{
			// The driver's sender is passed through unchanged; the driver's own EventArgs is not
			// forwarded.
			DrawerOpened?.Invoke (Sender, new DrawerEventArgs {  Device = Device });
		}

		private static void HandleDrawerClosed(Object Sender, HardwareDeviceObject Device, EventArgs Args)
		{
			DrawerClosed?.Invoke (Sender, new DrawerEventArgs { Device = Device });
		}
		
	}
}
