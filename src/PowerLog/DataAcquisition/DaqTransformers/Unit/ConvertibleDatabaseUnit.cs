/*
 * Describes a unit together with functions that convert values into it and back, a pair of scale
 * functions, and the unit it converts from. The constructor is private, so instances come only
 * from three factories. Unitless and BaseUnit give identity functions and no source unit, while
 * ConvertedUnit takes every function and the source unit from the caller. Each of the four Convert
 * methods returns 0.0 instead of calling a null function.
 */
using DataAcquisition.Interfaces;

using System;

namespace DataAcquisition.DaqTransformers.Unit
{
    public class ConvertibleDatabaseUnit : DatabaseUnit, IConvertibleUnit
    {
        public Func<double, double> ConvertFunc { get; private set; }
        public Func<double, double> ConvertBackFunc { get; private set; }
        public Func<double, double> ConvertScaleFunc { get; protected set; }
        public Func<double, double> ConvertScaleBackFunc { get; protected set; }

        public IUnit FromUnit { get; private set; }


        public static IConvertibleUnit Unitless()
        {
            // Each call builds a new instance with an empty group, so the unit is not a member of
            // its own group and ConvertibleGroup.Next or Previous on it throws
            // KeyNotFoundException. The format {0:F1} shows one decimal place, so 12.345 appears
            // as 12.3.
            return new ConvertibleDatabaseUnit(string.Empty, string.Empty, "{0:F1}", new ConvertibleGroup(new IUnit[0]), MeasurementSystem.NA, (x) => x, (x) => x, (x) => x, (x) => x, null);
        }

        public static IConvertibleUnit BaseUnit(string unitAbbreviation, string description, string stringFormat, IConvertibleGroup convertibleGroup,
            MeasurementSystem measurementSystem)
        {
            // The group is only stored; the new unit is not added to it, so membership is up to
            // the caller.
            return new ConvertibleDatabaseUnit(unitAbbreviation, description, stringFormat, convertibleGroup, measurementSystem, (x) => x, (x) => x, (x) => x, (x) => x, null);
        }

        public static IConvertibleUnit ConvertedUnit(string unitAbbreviation, string description, string stringFormat, IConvertibleGroup convertibleGroup,
            MeasurementSystem measurementSystem, Func<double, double> convertFunc, Func<double, double> convertBackFunc, Func<double, double> convertScale, 
            Func<double, double> convertScaleBack, IUnit fromUnit)
        {
            return new ConvertibleDatabaseUnit(unitAbbreviation, description, stringFormat, convertibleGroup, measurementSystem,
                convertFunc, convertBackFunc, convertScale, convertScaleBack, fromUnit);
        }

        private ConvertibleDatabaseUnit(string unitAbbreviation, string description, string stringFormat, IConvertibleGroup convertibleGroup, 
            MeasurementSystem measurementSystem, Func<double, double> convertFunc, Func<double, double> convertBackFunc, Func<double, double> convertScale,
            Func<double, double> convertScaleBack,
            IUnit fromUnit)
            : base(unitAbbreviation, description, stringFormat, convertibleGroup, measurementSystem)
        {
            ConvertFunc = convertFunc;
            ConvertBackFunc = convertBackFunc;
            ConvertScaleFunc = convertScale;
            ConvertScaleBackFunc = convertScaleBack;
            FromUnit = fromUnit;
        }

        public double Convert(double value)
        {
            // ConvertedUnit does not check its functions, so a null one yields 0.0 here rather
            // than an exception.
            if (ConvertFunc == null)
                return 0.0;
            return ConvertFunc(value);
        }

        public double ConvertBack(double value)
        {
            if (ConvertBackFunc == null)
                return 0.0;
            return ConvertBackFunc(value);
        }

        public double ConvertScale(double value)
        {
            if (ConvertScaleFunc == null)
                return 0.0;
            return ConvertScaleFunc(value);
        }

        public double ConvertScaleBack(double value)
        {
            if (ConvertScaleBackFunc == null)
                return 0.0;
            return ConvertScaleBackFunc(value);
        }
    }
}
