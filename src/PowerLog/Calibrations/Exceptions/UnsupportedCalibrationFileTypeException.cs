/*
 * Internal exception thrown when no loader in a CalibrationImageLoader chain accepts a file; it
 * keeps the file path in its own property.
 */
using System;

namespace Calibrations.Exceptions
{
    [Serializable]
    class UnsupportedCalibrationFileTypeException : CalibrationException
    {
        public string CalibrationFile { get; set; }

        /// <summary>
        /// Passes "" as the calibration Id, because only the file path is known when this exception
        /// is raised.
        /// </summary>
        public UnsupportedCalibrationFileTypeException(string filepath) : base("")
        {
            CalibrationFile = filepath;
        }

        public UnsupportedCalibrationFileTypeException(string filepath, string message) : base("", message)
        {
            CalibrationFile = filepath;
        }

        public UnsupportedCalibrationFileTypeException(string filepath, string message, Exception innerException) : base("", message, innerException)
        {
            CalibrationFile = filepath;
        }

        /// <summary>
        /// The path comes from the argument; the base class's serialization constructor is also
        /// given "" as the calibration Id.
        /// </summary>
        protected UnsupportedCalibrationFileTypeException(
          string filepath,
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base("", info, context)
        {
            CalibrationFile = filepath;
        }
    }
}
