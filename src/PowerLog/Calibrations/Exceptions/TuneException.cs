/*
 * Serializable exception for problems with tunes, which Vehicle.AddTune throws when a second tune
 * has the same module type.
 */
using System;

namespace Calibrations.Exceptions
{
    [Serializable]
    public class TuneException : Exception
    {
        #region Constructors

        public TuneException() { }

        public TuneException(string message) : base(message) { }

        public TuneException(string message, Exception inner) : base(message, inner) { }

        /// <summary>
        /// Restores only what the base Exception stored, since this class adds no fields.
        /// </summary>
        protected TuneException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        #endregion Constructors
    }
}
