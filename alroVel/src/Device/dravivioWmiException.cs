/*
 * Declares an exception that carries a message together with the exception that caused it.
 */
using System;

namespace alroVel.Device
{
    /// <summary>
    /// Windows Management Instrumentation failed.
    /// </summary>
    public class dravivioWmiException : Exception
    {
        /// <summary>
        /// Passes both arguments to the base Exception constructor unchanged.
        /// </summary>
        public dravivioWmiException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
