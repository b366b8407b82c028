/*
 * A unit defined by abbreviation, description, format string, convertible group and measurement
 * system, all fixed at construction. IsEquivalent treats two units as the same when their
 * measurement system and abbreviation match.
 */
using UnitConversion.Interfaces;

namespace UnitConversion.Unit
{
    public class DatabaseUnit : IUnit
    {
        public string UnitAbbreviation { get; private set; }
        public string Description { get; private set; }
        public string StringFormat { get; private set; }
        public IConvertibleGroup ConvertibleGroup { get; private set; }
        public MeasurementSystem MeasurementSystem { get; private set; }

        /// <summary>
        /// The group defaults to null and the system to MeasurementSystem.NA when omitted.
        /// </summary>
        public DatabaseUnit(string unitAbbreviation, string description, string stringFormat, IConvertibleGroup convertibleGroup = null, MeasurementSystem measurementSystem = MeasurementSystem.NA)
        {
            UnitAbbreviation = unitAbbreviation;
            Description = description;
            StringFormat = stringFormat;
            ConvertibleGroup = convertibleGroup;
            MeasurementSystem = measurementSystem;

        }

        public bool IsEquivalent(IUnit unit)
        {
            // Description, format and group are ignored: two "kg" units in the same system with
            // different descriptions are equivalent. A null unit gives false, because the
            // null-conditional yields null, which never equals the system value.
            return unit?.MeasurementSystem == MeasurementSystem && unit?.UnitAbbreviation == UnitAbbreviation;
        }
    }
}
