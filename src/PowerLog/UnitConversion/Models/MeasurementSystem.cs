/*
 * Entity for the MeasurementSystem table: a named system of at most 50 characters that owns its
 * measurement units.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace UnitConversion.Models
{
    [Table("MeasurementSystem")]
    public class MeasurementSystem
    {
        public MeasurementSystem()
        {
            // Starts with an empty unit set so a new instance never has a null collection.
            MeasurementUnits = new HashSet<MeasurementUnit>();
        }

        public long MeasurementSystemId { get; set; }

        [Required]
        [StringLength(50)]
        public string Name { get; set; }

        public virtual ICollection<MeasurementUnit> MeasurementUnits { get; set; }
    }
}
