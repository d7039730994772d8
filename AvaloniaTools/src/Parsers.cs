using System;
using System.Globalization;

namespace AvaloniaTools
{
    public static class Parsers
    {
        /// <summary>
        /// Returns 0 for null or unparsable input.
        /// </summary>
        public static int ParseInt(this object Input)
        {
            try
            {
                return int.Parse(Input.ToString());
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        private static readonly NumberFormatInfo CommaDecimal = new NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "." };

        /// <summary>
        /// Dots are replaced with commas and the comma is read as the decimal separator, so "1.5"
        /// and "1,5" both read as 1.5; failures return 0.
        /// </summary>
        public static double ParseDouble(this object Input)
        {
            try
            {
                return Double.Parse(Input.ToString().Replace('.', ','), CommaDecimal);
            }
            catch (Exception e)
            {
                return 0;
            }
        }
    }
}
