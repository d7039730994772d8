using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AvaloniaTools.Converters
{
    /// <summary>
    /// Shows a number as a percentage: 21 becomes "21 %".
    /// </summary>
    public class Percentage: BaseConverter, IValueConverter
    {
        public new object Convert(object Value, Type TargetType, object Parameter, CultureInfo Culture)
        {
            return Value == null ? "-" : Parsers.ParseDouble(Value) + " %";
        }
    }
}
