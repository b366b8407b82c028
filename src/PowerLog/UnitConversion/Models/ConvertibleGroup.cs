/*
 * Entity for the ConvertibleGroup table: a group of measurement units identified by a required
 * Name of at most 50 characters.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace UnitConversion.Models
{
    [Table("ConvertibleGroup")]
    public class ConvertibleGroup
    {
        public ConvertibleGroup()
        {
            // A new group starts with an empty set instead of a null collection.
            MeasurementUnits = new HashSet<MeasurementUnit>();
        }

        public long ConvertibleGroupId { get; set; }

        [Required]
        [StringLength(50)]
        public string Name { get; set; }

        public virtual ICollection<MeasurementUnit> MeasurementUnits { get; set; }
    }
}
