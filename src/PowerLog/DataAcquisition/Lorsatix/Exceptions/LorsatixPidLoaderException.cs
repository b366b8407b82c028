/*
 * Exception for pid loading failures, with an optional inner exception; BasicPidLoader throws it
 * when PidLoaderDetails has null set names.
 */
using System;

namespace DataAcquisition.Lorsatix.Exceptions
{
    public class LorsatixPidLoaderException : Exception
    {
        public LorsatixPidLoaderException(string message, Exception innerException = null) : base(message, innerException) { }
    }
}
