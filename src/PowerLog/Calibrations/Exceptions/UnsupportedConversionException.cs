/*
 * Serializable exception that carries the name of a conversion type that could not be handled,
 * next to the usual message and inner exception.
 */
using System;

namespace Calibrations.Exceptions
{
    [Serializable]
    public class UnsupportedConversionException : Exception
    {
        #region Properties

        public string ConversionType { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// With this overload the message is the default Exception message and only ConversionType
        /// is set.
        /// </summary>
        public UnsupportedConversionException(string conversionType)
        {
            ConversionType = conversionType;
        }

        public UnsupportedConversionException(string conversionType, string message) : base(message)
        {
            ConversionType = conversionType;
        }

        public UnsupportedConversionException(string conversionType, string message, Exception inner) : base(message, inner)
        {
            ConversionType = conversionType;
        }

        /// <summary>
        /// ConversionType comes from the argument rather than from info, because this class writes
        /// nothing extra during serialization.
        /// </summary>
        protected UnsupportedConversionException(
          string conversionType,
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            ConversionType = conversionType;
        }

        #endregion Constructors
    }
}
