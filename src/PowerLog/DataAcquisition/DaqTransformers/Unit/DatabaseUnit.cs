/*
 * Holds a unit's abbreviation, description, format string, convertible group and measurement
 * system. Every value is set once in the constructor and cannot be changed from outside, and none
 * is checked, so nulls are stored as given.
 */
using DataAcquisition.Interfaces;

namespace DataAcquisition.DaqTransformers.Unit
{
    public class DatabaseUnit : IUnit
    {
        public string UnitAbbreviation { get; private set; }
        public string Description { get; private set; }
        public string StringFormat { get; private set; }
        public IConvertibleGroup ConvertibleGroup { get; private set; }
        public MeasurementSystem MeasurementSystem { get; private set; }

        public DatabaseUnit(string unitAbbreviation, string description, string stringFormat, IConvertibleGroup convertibleGroup, MeasurementSystem measurementSystem)
        {
            UnitAbbreviation = unitAbbreviation;
            Description = description;
            StringFormat = stringFormat;
            ConvertibleGroup = convertibleGroup;
            MeasurementSystem = measurementSystem;
        }
    }
}
