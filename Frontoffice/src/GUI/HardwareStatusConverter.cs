/*
 * Binding converter that reports whether the subprocess named by the bound value is started. When
 * the parameter is anything other than "true", it reports whether the subprocess is not started.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using AvaloniaTools.Converters;
using IO_Tools;
using CheckoutCore;

namespace Frontoffice.GUI
{
    public class HardwareStatusConverter : BaseConverter, IValueConverter
    {
        public object Convert(object Value, Type TargetType, object Parameter, CultureInfo Culture)
        {
            SubprocessState State = CheckoutCore.Hardware.Connections.GetProcessState(Value.ToString());

            if (Parameter.ToString().Equals("true"))
            {
                return State == SubprocessState.Started;
            }

            return State != SubprocessState.Started;
        }
    }
}
