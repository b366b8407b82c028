/*
 * Copies a calibration item's id, value limits, display format, minor and major adjustment steps,
 * conversion, data type, size and name into properties when constructed. The properties are read
 * once, so later changes to the item's simple values are not reflected here.
 */
using Calibrations.Interfaces;
using System;

namespace Ixravo.PowerCal.ViewModels
{
    /// <summary>
    /// Common data properties for a tune item
    /// </summary>
    public class TuneItemMetaData
    {
        public String Id { get; protected set; }
        public double MinimumValue { get; protected set; }
        public double MaximumValue { get; protected set; }
        public String DisplayFormat { get; protected set; }
        public double MinorIncrement { get; protected set; }
        public double MajorIncrement { get; protected set; }
        /// <summary>
        /// Conversion, DataType and Name have no setter, so only the constructor assigns them; the
        /// other properties can also be reassigned by derived classes through their protected
        /// setters.
        /// </summary>
        public IConversion Conversion { get; }

        /// <summary>
        /// Get property views data type
        /// </summary>
        public Type DataType { get; }

        public int DataSize { get; protected set; }

        public String Name { get; }

        public TuneItemMetaData(ICalibrationItem calibrationItem)
        {
            Id = calibrationItem.Id;
            MinimumValue = calibrationItem.MinValue;
            MaximumValue = calibrationItem.MaxValue;
            DisplayFormat = calibrationItem.DisplayFormat;
            MinorIncrement = calibrationItem.MinorAdjustIncrement;
            MajorIncrement = calibrationItem.MajorAdjustIncrement;
            Conversion = calibrationItem.Conversion;
            DataType = calibrationItem.DataType;
            DataSize = calibrationItem.DataSize;
            Name = calibrationItem.Name;
        }
    }
}
