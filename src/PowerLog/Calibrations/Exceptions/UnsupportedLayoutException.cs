/*
 * Serializable exception that carries the name of a layout type that could not be handled, next to
 * the usual message and inner exception.
 */
using System;

namespace Calibrations.Exceptions
{
    [Serializable]
    public class UnsupportedLayoutException : Exception
    {
        #region Properties

        public string LayoutType { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// With this overload the message is the default Exception message and only LayoutType is
        /// set.
        /// </summary>
        public UnsupportedLayoutException(string layoutType)
        {
            LayoutType = layoutType;
        }

        public UnsupportedLayoutException(string layoutType, string message) : base(message)
        {
            LayoutType = layoutType;
        }

        public UnsupportedLayoutException(string layoutType, string message, Exception inner) : base(message, inner)
        {
            LayoutType = layoutType;
        }

        /// <summary>
        /// LayoutType comes from the argument, not from info, because no override of GetObjectData
        /// stores it.
        /// </summary>
        protected UnsupportedLayoutException(
          string layoutType,
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            LayoutType = layoutType;
        }

        #endregion Constructors
    }
}
