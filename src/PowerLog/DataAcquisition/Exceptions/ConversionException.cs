/*
 * Exception carrying the source and target unit names of a failed conversion, alongside the
 * message and an optional inner exception.
 */
using System;

namespace DataAcquisition.Exceptions
{
    public class ConversionException : Exception
    {
        public string FromUnit { get; private set; }

        public string ToUnit { get; private set; }
        public ConversionException(string fromUnit, string toUnit,string message, Exception innerException = null) : base(message, innerException)
        {
            FromUnit = fromUnit;
            ToUnit = toUnit;
        }
    }
}
