/*
 * Loads the set of MeasurementUnit definitions as an enumerable.
 */
namespace DataAcquisition.Interfaces;

using System.Collections.Generic;
using Models;

public interface IUnitConversionLoader
{
    IEnumerable<MeasurementUnit> LoadMeasurementUnits();
}
