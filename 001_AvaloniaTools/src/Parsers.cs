using System;

namespace AvaloniaTools
{
    public class Parsers
    {
        /// <summary>
        /// Returns 0 for null or unparsable input.
        /// </summary>
        public static int ParseInt(object Input)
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

        /// <summary>
        /// Dots are replaced with commas before parsing with the current culture, so "1.5" reads as
        /// 1.5 only where the comma is the decimal separator; failures return 0.
        /// </summary>
        public static double ParseDouble(object Input)
        {
            try
            {
                return Double.Parse(Input.ToString().Replace('.', ','));
            }
            catch (Exception e)
            {
                return 0;
            }
        }
    }
}
