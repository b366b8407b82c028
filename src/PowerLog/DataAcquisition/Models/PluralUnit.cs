/*
 * Links a measurement unit id to its list of plural unit components; WithPluralUnitComponents sets
 * that list and returns the same instance for chaining.
 */
using System.Collections.Generic;

namespace DataAcquisition.Models
{
    public class PluralUnit
    {
        public int PluralUnitId { get; set; }
        public int MeasurementUnitId { get; set; }

        public virtual System.Collections.Generic.List<PluralUnitComponent> PluralUnitComponents { get; set; }

        public PluralUnit WithPluralUnitComponents(List<PluralUnitComponent> pluralUnitComponents)
        {
            this.PluralUnitComponents = pluralUnitComponents;
            return this;
        }

    }
}
