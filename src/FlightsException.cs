/*
 * Exception type used by the data layer for validation failures and for rewrapped database errors.
 */
using System;

namespace FlightsDAL
{
    public class FlightsException : Exception
    {
        public FlightsException() : base()
        {
        }

        public FlightsException(string message) : base(message)
        {
        }
    }
}
