/*
 * Implements Avalonia's IValueConverter with both directions returning null; the converters here
 * derive from it and supply their own Convert.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace AvaloniaTools.Converters
{
    public class BaseConverter: IValueConverter
    {
        public object Convert(object Value, Type TargetType, object Parameter, CultureInfo Culture)
        {
            return null;
        }

        public object ConvertBack(object Value, Type TargetType, object Parameter, CultureInfo Culture)
        {
            return null;
        }
    }
}
