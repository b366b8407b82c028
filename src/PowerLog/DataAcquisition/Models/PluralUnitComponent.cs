using DataAcquisition.Models;
using System.Linq;

namespace DataAcquisition.Models
{
    /// <summary>
    /// Helper method to define the association of a plural unit to one its components
    /// </summary>
    public class PluralUnitComponent
    {
        /// <summary>
        /// The key of this item
        /// </summary>
        public int PluralUnitComponentId { get; set; }

        /// <summary>
        /// The id of the component measurement unit
        /// </summary>
        public int MeasurementUnitId { get; set; }

        /// <summary>
        /// The id of the plural unit
        /// </summary>
        public int PluralUnitId { get; set; }

        /// <summary>
        /// Is this component from the numerator or the denominator of the parent plural unit
        /// </summary>
        public bool IsNumeratorUnit { get; set; }

        /// <summary>
        /// Specifies the hierarchical order of the components within the multi unit (eg: miles per gallon, or (yard / second) / second
        /// </summary>
        public int UnitOrder { get; set; }

        /// <summary>
        /// The focus measurement unit record
        /// </summary>
        public virtual MeasurementUnit MeasurementUnit { get; set; }

        /// <summary>
        /// Method for quickly loading the focus measurement unit in-situ
        /// </summary>
        /// <param name="measurementUnit"></param>
        /// <returns></returns>
        public PluralUnitComponent WithMeasurementUnit(MeasurementUnit measurementUnit)
        {
            // Only the navigation property is assigned. MeasurementUnitId is not updated from the
            // unit passed in, so callers must keep the two consistent.
            MeasurementUnit = measurementUnit;
            // Returning this allows the call to be chained, for example new PluralUnitComponent {
            // UnitOrder = 1 }.WithMeasurementUnit(unit).
            return this;
        }
    }
}
