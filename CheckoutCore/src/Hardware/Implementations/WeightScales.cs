/*
 * Keeps a process-wide registry of weight scale drivers keyed by DeviceId. It picks the scales
 * that fit a weight unit, either directly or through the units that ArticleUnits links to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IO_Drivers;
using IO_Drivers.Interfaces;

namespace CheckoutCore.Hardware.Implementations
{
    public class RegisteredWeightScale
    {
        public HardwareDeviceObject Device;
        public Driver Scale;

        public IWeightScale GetScale()
        {
            return (IWeightScale)Scale;
        }
    }

    public class WeightScales
    {

        private static Dictionary<String, RegisteredWeightScale> RegisteredWeightScales = new Dictionary<string, RegisteredWeightScale>();

        public static void RegisterWeightScale(HardwareDeviceObject Device, Driver Scale)
        {
            RegisteredWeightScales.TryAdd(Device.DeviceId, new RegisteredWeightScale() { Device = Device, Scale = Scale, });
        }

        public static void UnregisterWeightScale(HardwareDeviceObject Device)
        {
            RegisteredWeightScale Scale = RegisteredWeightScales[Device.DeviceId];

            try
            {
                RegisteredWeightScales.Remove(Device.DeviceId);
            }
            catch (Exception)
            {

            }
        }

        public static RegisteredWeightScale[] FetchWeightScales(int UnitId)
        {
            int[] AvailableUnits = ArticleUnits.FetchLinkedWeights(UnitId).Keys.ToArray();
            // Since && binds tighter than ||, a scale matches when it is unlinked with
            // WeightUnitId equal to UnitId, or linked with WeightUnitId among the linked keys. For
            // UnitId 5, an unlinked scale on 7 is excluded, while a linked scale on 7 is returned
            // if 7 is a key.
            return RegisteredWeightScales.Values.Where(Scale => !Scale.Device.WeightUnitLinked && Scale.Device.WeightUnitId == UnitId || Scale.Device.WeightUnitLinked && AvailableUnits.Contains(Scale.Device.WeightUnitId)).ToArray();
        }

    }
}
