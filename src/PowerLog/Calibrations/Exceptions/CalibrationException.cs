/*
 * Serializable base exception that records the Id of the calibration involved, next to the usual
 * message and inner exception.
 */
using System;

namespace Calibrations.Exceptions
{
    [Serializable]
    public class CalibrationException : Exception
    {
        public string CalibrationId { get; set; }

        /// <summary>
        /// With this overload the message is the default Exception message.
        /// </summary>
        public CalibrationException(string calibrationId)
        {
            CalibrationId = calibrationId;
        }

        public CalibrationException(string calibrationId, string message) : base(message)
        {
            CalibrationId = calibrationId;
        }

        public CalibrationException(string calibrationId, string message, Exception inner) : base(message, inner)
        {
            CalibrationId = calibrationId;
        }

        /// <summary>
        /// CalibrationId comes from the argument rather than from info, because this class adds
        /// nothing of its own to the serialized data.
        /// </summary>
        protected CalibrationException(
          string calibrationId,
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            CalibrationId = calibrationId;
        }
    }
}
