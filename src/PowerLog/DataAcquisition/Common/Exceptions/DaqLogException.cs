/*
 * Exception for DAQ log errors; its only constructor requires both a message and an inner
 * exception.
 */
namespace DataAcquisition.Common.Exceptions
{
    using System;

    public class DaqLogException : Exception
    {
        public DaqLogException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
