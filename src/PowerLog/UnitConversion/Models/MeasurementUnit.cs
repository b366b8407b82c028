/*
 * Entity for the MeasurementUnit table. Each unit requires an abbreviation of at most 25
 * characters, a description and a format string, and must belong to one measurement system. It may
 * belong to a convertible group. It links to its linear conversions, plural units and plural-unit
 * components.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace UnitConversion.Models
{
    [Table("MeasurementUnit")]
    public class MeasurementUnit
    {
        public MeasurementUnit()
        {
            // PluralUnits and PluralUnitComponents start empty. LinearConversions is not set here.
            PluralUnits = new HashSet<PluralUnit>();
            PluralUnitComponents = new HashSet<PluralUnitComponent>();
        }

        public long MeasurementUnitId { get; set; }

        public bool IsPivotUnit { get; set; }

        [Required]
        [StringLength(25)]
        public string UnitAbbreviation { get; set; }

        [Required]
        [StringLength(50)]
        public string Description { get; set; }

        [Required]
        [StringLength(50)]
        public string StringFormat { get; set; }

        /// <summary>
        /// Nullable, so a unit can exist without a convertible group, while MeasurementSystemId is
        /// required.
        /// </summary>
        public long? ConvertibleGroupId { get; set; }

        public long MeasurementSystemId { get; set; }

        public virtual ConvertibleGroup ConvertibleGroup { get; set; }

        public virtual MeasurementSystem MeasurementSystem { get; set; }

        public virtual ICollection<PluralUnit> PluralUnits { get; set; }

        public virtual ICollection<LinearConversion> LinearConversions { get; set; }

        public virtual ICollection<PluralUnitComponent> PluralUnitComponents { get; set; }

        [NotMapped]
        public virtual LinearConversion LinearConversion
        {
            get
            {
                // Returns the first loaded conversion, or null when there are none. It needs
                // LinearConversions to be populated; both loaders fill it through Include.
                return LinearConversions.FirstOrDefault();
            }
        }
    }
}
