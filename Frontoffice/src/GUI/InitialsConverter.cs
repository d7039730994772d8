/*
 * Turns text into at most three initials, taking the first character of each space-separated word.
 * Empty words caused by repeated spaces are skipped.
 */
using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using AvaloniaTools;
using AvaloniaTools.Converters;

namespace Frontoffice.GUI
{
    public class InitialsConverter : IValueConverter
    {
        public object Convert(object Value, Type TargetType, object Parameter, CultureInfo Culture)
        {
            string[] Words = Value.ToString().Split(" ");

            string Initials = "";

            foreach (string Word in Words)
            {
                if (Word.Length > 0)
                {
                    Initials += Word[0].ToString();
                }
            }

            if (Initials.Length <= 3)
            {
                return Initials;
            }

            // Example: "New York City Hall" gives "NYCH", which is cut to "NYC".
            return Initials.Substring(0, 3);
        }

        public object ConvertBack(object Value, Type TargetType, object Parameter, CultureInfo Culture)
        {
            // Returns the value unchanged.
            return Value;
        }
    }
}
