/*
 * Entity for the PluralUnit table: a unit owned by one MeasurementUnit and made up of
 * PluralUnitComponent rows.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace UnitConversion.Models
{
    [Table("PluralUnit")]
    public class PluralUnit
    {
        public PluralUnit()
        {
            // Starts with an empty component set, so a new instance never has a null collection.
            PluralUnitComponents = new HashSet<PluralUnitComponent>();
        }

        public long PluralUnitId { get; set; }

        public long MeasurementUnitId { get; set; }

        public virtual MeasurementUnit MeasurementUnit { get; set; }

        public virtual ICollection<PluralUnitComponent> PluralUnitComponents { get; set; }
    }
}
