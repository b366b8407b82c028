/*
 * A DatabaseUnit that also carries four double-to-double functions (convert, convert back, scale,
 * scale back) and the unit it converts from. The constructor is private, so instances come only
 * from the three factories. Unitless and BaseUnit supply identity functions and no source unit.
 * ConvertedUnit takes every function and the source unit from the caller. Each public conversion
 * method calls the matching stored function.
 */
using System;
using UnitConversion.Interfaces;

namespace UnitConversion.Unit
{
    public class ConvertibleDatabaseUnit : DatabaseUnit, IConvertibleUnit
    {
        public Func<double, double> ConvertFunc { get; private set; }
        public Func<double, double> ConvertBackFunc { get; private set; }
        /// <summary>
        /// These two setters are protected, so subclasses can replace the scale functions. The
        /// convert functions cannot be replaced after construction.
        /// </summary>
        public Func<double, double> ConvertScaleFunc { get; protected set; }
        public Func<double, double> ConvertScaleBackFunc { get; protected set; }
        public IUnit FromUnit { get; private set; }

        public static IConvertibleUnit Unitless()
        {
            // Empty abbreviation and description, one-decimal format, an empty group and
            // MeasurementSystem.NA. All four functions return their input unchanged, so
            // Convert(2.5) is 2.5.
            return new ConvertibleDatabaseUnit(string.Empty, string.Empty, "{0:F1}", new ConvertibleGroup(new IUnit[0]), MeasurementSystem.NA, x => x, x => x, x => x, x => x, null);
        }

        public static IConvertibleUnit BaseUnit(string unitAbbreviation, string description, string stringFormat, IConvertibleGroup convertibleGroup, MeasurementSystem measurementSystem)
        {
            // Identity functions and a null FromUnit: a base unit converts to itself.
            return new ConvertibleDatabaseUnit(unitAbbreviation, description, stringFormat, convertibleGroup, measurementSystem, x => x, x => x, x => x, x => x, null);
        }

        public static IConvertibleUnit ConvertedUnit(string unitAbbreviation, string description, string stringFormat, IConvertibleGroup convertibleGroup, MeasurementSystem measurementSystem, Func<double, double> convertFunc, Func<double, double> convertBackFunc, Func<double, double> convertScale, Func<double, double> convertScaleBack, IUnit fromUnit)
        {
            // The caller may pass null for any function. The matching method then returns 0.
            return new ConvertibleDatabaseUnit(unitAbbreviation, description, stringFormat, convertibleGroup, measurementSystem, convertFunc, convertBackFunc, convertScale, convertScaleBack, fromUnit);
        }

        private ConvertibleDatabaseUnit(string unitAbbreviation, string description, string stringFormat, IConvertibleGroup convertibleGroup, MeasurementSystem measurementSystem, Func<double, double> convertFunc, Func<double, double> convertBackFunc, Func<double, double> convertScale, Func<double, double> convertScaleBack, IUnit fromUnit) : base(unitAbbreviation, description, stringFormat, convertibleGroup, measurementSystem)
        {
            ConvertFunc = convertFunc;
            ConvertBackFunc = convertBackFunc;
            ConvertScaleFunc = convertScale;
            ConvertScaleBackFunc = convertScaleBack;
            FromUnit = fromUnit;
        }

        public double ConvertScale(double value)
        {
            // With a null function the result is 0 whatever the input, so ConvertScale(5) returns
            // 0, not 5.
            return ConvertScaleFunc == null ? 0 : ConvertScaleFunc.Invoke(value);
        }

        public double Convert(double value)
        {
            return ConvertFunc == null ? 0 : ConvertFunc.Invoke(value);
        }

        public double ConvertBack(double value)
        {
            return ConvertBackFunc == null ? 0 : ConvertBackFunc.Invoke(value);
        }

        public double ConvertScaleBack(double value)
        {
            return ConvertScaleBackFunc == null ? 0 : ConvertScaleBackFunc.Invoke(value);
        }
    }
}
