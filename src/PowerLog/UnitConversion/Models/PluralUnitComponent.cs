/*
 * Entity for the PluralUnitComponent table. It places one MeasurementUnit into one PluralUnit,
 * with an IsNumeratorUnit flag and a UnitOrder position.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace UnitConversion.Models
{
    [Table("PluralUnitComponent")]
    public class PluralUnitComponent
    {
        public long PluralUnitComponentId { get; set; }

        public long MeasurementUnitId { get; set; }

        public long PluralUnitId { get; set; }

        public bool IsNumeratorUnit { get; set; }

        public long UnitOrder { get; set; }

        public virtual MeasurementUnit MeasurementUnit { get; set; }

        public virtual PluralUnit PluralUnit { get; set; }
    }
}
