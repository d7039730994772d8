/*
 * Keeps a process-wide registry of EFT terminal drivers keyed by DeviceId, each wrapped with its
 * HardwareDeviceObject. Callers register and unregister devices, then fetch array snapshots
 * filtered by payment method, by negative-transaction support or by the driver's exact runtime
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IO_Drivers;
using IO_Drivers.Interfaces;

namespace CheckoutCore.Hardware.Implementations
{
    public class RegisteredEFTTerminal
    {
        public HardwareDeviceObject Device;
        public Driver Terminal;

        public IEFTTerminal GetTerminal()
        {
            // Throws InvalidCastException if the stored driver does not implement IEFTTerminal.
            return (IEFTTerminal)Terminal;
        }
    }

    public class EFTTerminals
    {

        private static Dictionary<String, RegisteredEFTTerminal> RegisteredEFTTerminals = new Dictionary<string, RegisteredEFTTerminal>();

        public static void RegisterEFTTerminal(HardwareDeviceObject Device, Driver Terminal)
        {
            RegisteredEFTTerminals.TryAdd(Device.DeviceId, new RegisteredEFTTerminal() { Device = Device, Terminal = Terminal, });
        }

        public static void UnregisterEFTTerminal(HardwareDeviceObject Device)
        {
            RegisteredEFTTerminal Terminal = RegisteredEFTTerminals[Device.DeviceId];

            try
            {
                RegisteredEFTTerminals.Remove(Device.DeviceId);
            }
            catch (Exception)
            {

            }
        }

        public static RegisteredEFTTerminal[] FetchEFTTerminals()
        {
            return RegisteredEFTTerminals.Values.ToArray();
        }
        public static RegisteredEFTTerminal[] FetchEFTTerminals(int PaymentId, bool NegativeTransaction)
        {
            // Because of short-circuiting, SupportNegativeTransactions is queried only when
            // NegativeTransaction is true. For PaymentId 3 and true, a terminal with
            // PaymentMethodId 3 whose driver reports no support is left out.
            return RegisteredEFTTerminals.Values.Where(Terminal => Terminal.Device.PaymentMethodId == PaymentId && (!NegativeTransaction || Terminal.GetTerminal().SupportNegativeTransactions())).ToArray();
        }
        public static RegisteredEFTTerminal[] FetchEFTTerminals(Type ConnectionType)
        {
            // Equals on Type matches only the exact runtime class, so a driver that subclasses
            // ConnectionType is not returned.
            return RegisteredEFTTerminals.Values.Where(Terminal => Terminal.GetTerminal().GetType().Equals(ConnectionType)).ToArray();
        }

    }
}
