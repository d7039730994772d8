using System;

namespace CheckoutCore
{

    /// <summary>
    ///  A thin wrapper around the built-in Math library.
    /// </summary>
    public class Math
    {
        // --------------------------------------------------------------------------------
        // Round a floating point number to a given amount of precision. Rounds away from zero.
        // --------------------------------------------------------------------------------
        public static double Round(double Input, int Digits)
        {
            // This overrides the default banker's rounding, so 2.345 rounds to 2.35 where the
            // default gives 2.34, allowing for floating-point representation.
            return System.Math.Round(Input, Digits, MidpointRounding.AwayFromZero);
        }
        // --------------------------------------------------------------------------------


        // --------------------------------------------------------------------------------
        // Return the absolute value of argument Input.
        // --------------------------------------------------------------------------------
        public static double Abs(double Input)
        {
            return System.Math.Abs(Input);
        }
        // --------------------------------------------------------------------------------


        // --------------------------------------------------------------------------------
        // Perform a floor operation on a decimal number. Same as Math.Floor.
        // --------------------------------------------------------------------------------
        public static double Floor(double Input)
        {
            return System.Math.Floor(Input);
        }
        // --------------------------------------------------------------------------------


        // --------------------------------------------------------------------------------
        // Perform a ceiling operation on a decimal number. Same as Math.Ceiling.
        // --------------------------------------------------------------------------------
        public static double Ceiling(double Input)
        {
            return System.Math.Ceiling(Input);
        }
        // --------------------------------------------------------------------------------

    }
}
