/*
 * Declares the common contract for a calibration item. It covers where the item sits in an image
 * (Address, DataType, DataSize), its allowed range and adjust increments, and an IConversion
 * between raw and physical values. It also holds units, display and editing flags, loading from
 * and saving to an image, and property-change notification.
 */
using System;
using System.ComponentModel;
using Calibrations.Images;
using Calibrations.CalibrationItems.Units;
using UnitConversion.Interfaces;
using PowerCal.Model;

namespace Calibrations.Interfaces
{
    public interface ICalibrationItem : ISearchableCalItem
    {
        string Id { get; set; }
        long Address { get; set; }
        Type DataType { get; set; }
        double MinValue { get; set; }
        double MaxValue { get; set; }
        string DisplayFormat { get; set; }
        bool IsReadOnly { get; set; }
        IConversion Conversion { get; set; }
        double MinorAdjustIncrement { get; set; }
        double MajorAdjustIncrement { get; set; }
        CalibrationUnit Units { get; set; }
        string PhysicalUnits { get; set; }
        int DataSize { get; }
        bool IsEnabled { get; set; }
        bool IsVisible { get; set; }
        bool WatchForChanges { get; set; }

        object GetValue();
        void ConvertUnits(IUnit toUnit);
        void Save(ICalibrationImage image);
        void Load(ICalibrationImage image);
        long GetRawFileValue(double value);
        bool CanBeModified();

        event PropertyChangedEventHandler PropertyChanged;
    }
}
