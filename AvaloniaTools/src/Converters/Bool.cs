/*
 * Turns a bound bool into a bool chosen by the converter parameter: "True" or "Y" keeps it,
 * "False" or "N" negates it, and anything else yields false.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AvaloniaTools.Converters
{
    public class Bool: BaseConverter, IValueConverter
    {
        public new object Convert(object Value, Type TargetType, object Parameter, CultureInfo Culture)
        {
            switch (Parameter.ToString())
            {
                case "False":
                case "N":
                    return !((bool) Value);
                case "True":
                case "Y":
                    return (bool) Value;
                default:
                    return false;
            }
        }
        
    }
}
