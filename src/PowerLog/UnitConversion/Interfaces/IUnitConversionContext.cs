/*
 * Contract exposing the unit-conversion data sets as enumerables: plural units and their
 * components, groups, linear conversions, measurement systems and units.
 */
using System.Collections.Generic;
using UnitConversion.Models;

namespace UnitConversion.Interfaces
{
    public interface IUnitConversionContext
    {
        IEnumerable<PluralUnit> PluralUnits { get; set; }
        IEnumerable<PluralUnitComponent> PluralUnitCompnents { get; set; }
        IEnumerable<ConvertibleGroup> ConvertibleGroups { get; set; }
        IEnumerable<LinearConversion> LinearConversions { get; set; }
        IEnumerable<MeasurementSystem> MeasurementSystems { get; set; }
        IEnumerable<MeasurementUnit> MeasurementUnits { get; set; }
    }
}
