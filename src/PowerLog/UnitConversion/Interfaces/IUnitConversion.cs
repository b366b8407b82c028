/*
 * Contract implemented by UnitConversionCore: builds conversion delegates by unit or abbreviation
 * and resolves units and groups. Delegate getters return null when the units cannot be converted
 * into each other.
 */
using UnitConversion.Unit;

namespace UnitConversion.Interfaces
{
    public interface IUnitConversion
    {
        MeasurementSystem GlobalMeasurementSystem { get; }
        System.Func<TIn, TOut> GetConversion<TIn, TOut>(IUnit fromType, IUnit toType);
        System.Func<double, double> GetDoubleConversion(IUnit fromType, IUnit toType);
        System.Func<double, double> GetDoubleConversion(string fromUnitAbbreviation, string toUnitAbbreviation);
        System.Func<double, double> GetDoubleCoefficient(IUnit fromType, IUnit toType);
        System.Func<double, double> GetDoubleCoefficient(string fromUnitAbbreviation, string toUnitAbbreviation);
        IConvertibleUnit FromUnit(string unitAbbreviation);
        IConvertibleGroup GetConvertibleGroup(IUnit unit);
    }
}
