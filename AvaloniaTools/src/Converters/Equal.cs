using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AvaloniaTools.Converters
{
    /// <summary>
    /// True when the value and the parameter have the same text.
    /// </summary>
    public class Equal: BaseConverter, IValueConverter
    {
        public new object Convert(object Value, Type TargetType, object Parameter, CultureInfo Culture)
        {
            return Value?.ToString() == Parameter?.ToString();
        }
    }
}
