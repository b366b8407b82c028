/*
 * Exception type whose only constructor requires both a message and an inner exception.
 */
using System;

namespace DataAcquisition.Lorsatix.Exceptions
{
    public class LorsatixDaqLogException : Exception
    {
        public LorsatixDaqLogException(string message, Exception innerException) : base(message, innerException) { }
    }
}
