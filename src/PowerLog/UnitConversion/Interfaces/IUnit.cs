/*
 * Contract for a unit: abbreviation, description, display format string, group and measurement
 * system.
 */
using UnitConversion.Unit;

namespace UnitConversion.Interfaces
{
    public interface IUnit
    {
        string UnitAbbreviation { get; }
        string Description { get; }
        string StringFormat { get; }
        IConvertibleGroup ConvertibleGroup { get; }
        MeasurementSystem MeasurementSystem { get; }
        bool IsEquivalent(IUnit unit);
    }
}
