/*
 * Describes a measurement unit: its abbreviation, description, format string, whether it is the
 * pivot unit, and the ids of its measurement system and optional convertible group. The virtual
 * properties hold the related group, system, plural form and linear conversion. Each With method
 * sets one of them and returns the same instance, so calls can be chained after construction.
 */
namespace DataAcquisition.Models
{
    public class MeasurementUnit
    {
        public int MeasurementUnitId { get; set; }
        public bool IsPivotUnit { get; set; }
        public string UnitAbbreviation { get; set; }
        public string Description { get; set; }
        public string StringFormat { get; set; }
        /// <summary>
        /// Null when the unit belongs to no convertible group.
        /// </summary>
        public int? ConvertibleGroupId { get; set; }
        public int MeasurementSystemId { get; set; }

        public virtual ConvertibleGroup ConvertibleGroup { get; set; }
        public virtual MeasurementSystem MeasurementSystem { get; set; }
        public virtual PluralUnit PluralUnit { get; set; }
        public virtual LinearConversion LinearConversion { get; set; }

        public MeasurementUnit WithConvertibleGroup(ConvertibleGroup convertibleGroup)
        {
            this.ConvertibleGroup = convertibleGroup;
            return this;
        }

        public MeasurementUnit WithMeasurementSystem( MeasurementSystem measurementSystem)
        {
            this.MeasurementSystem = measurementSystem;
            return this;
        }

        public MeasurementUnit WithPluralUnit(PluralUnit pluralUnit)
        {
            this.PluralUnit = pluralUnit;
            return this;
        }

        public MeasurementUnit WithLinearConversion(LinearConversion linearConversion)
        {
            this.LinearConversion = linearConversion;
            return this;
        }

    }
}
