/*
 * A binding value converter that passes values through unchanged unless their text form is blank.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace AvaloniaTools.Converters
{
    public class Empty: BaseConverter, IValueConverter
    {
        /// <summary>
        /// This hides BaseConverter's Convert instead of overriding it, so calls through
        /// IValueConverter reach it but calls through a BaseConverter reference do not.
        /// </summary>
        public new object Convert(object Value, Type TargetType, object Parameter, CultureInfo Culture)
        {
            // Null or empty text is shown as "-".
            return string.IsNullOrEmpty(Value?.ToString()) ? "-" : Value;
        }
    }
}
