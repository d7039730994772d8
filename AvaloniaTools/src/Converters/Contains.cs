/*
 * Reports whether the bound value, cast directly to List<string>, holds the converter parameter's
 * string form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AvaloniaTools.Converters
{
    public class Contains: BaseConverter, IValueConverter
    {
        public new object Convert(object Value, Type TargetType, object Parameter, CultureInfo Culture)
        {
            List<string> Params = (List<string>) Value;
            return Params.Contains(Parameter.ToString());
        }
    }
}
