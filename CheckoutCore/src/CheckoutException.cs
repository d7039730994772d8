/*
 * Defines an exception that carries a short code string alongside its message, which callers can
 * test through Code instead of the message text.
 */
using System;

namespace CheckoutCore
{
    // ------------------------------------------------------------------------------
    // Exceptions that are thrown by the application
    // ------------------------------------------------------------------------------
    public class CheckoutException : Exception
    {
        /// <summary>
        /// Set once in the constructor and read-only afterwards.
        /// </summary>
        public string Code { get; }

        public CheckoutException(string ExceptionMessage, string ExceptionCode)
            : base(ExceptionMessage)
        {
            Code = ExceptionCode;
        }
    }
    // ------------------------------------------------------------------------------

}
