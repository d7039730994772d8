/*
 * Formats bound values as currency text: the value goes through Parsers.ParseDouble, then
 * Currencies.Format. Parameter and Culture are ignored in both directions.
 */
using System;
using System.Globalization;

using Avalonia.Data.Converters;

using AvaloniaTools;

using CheckoutCore;

namespace Frontoffice.Converters;

public class Currency: IValueConverter
{
    public object? Convert(object? Value, Type TargetType, object? Parameter, CultureInfo Culture)
    {
        return Currencies.Format(Parsers.ParseDouble(Value));
    }

    public object? ConvertBack(object? Value, Type TargetType, object? Parameter, CultureInfo Culture)
    {
        return 1;
    }
}
