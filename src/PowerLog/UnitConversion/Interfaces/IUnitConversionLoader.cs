/*
 * Source of measurement-unit records; UnitConversionCore calls it afresh on each lookup.
 */
using System.Collections.Generic;
using UnitConversion.Models;

namespace UnitConversion.Interfaces
{
    public interface IUnitConversionLoader
    {
        IEnumerable<MeasurementUnit> LoadMeasurementUnits();
    }
}
