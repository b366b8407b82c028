/*
 * Maps measurement-system records to the enum by name, builds converted units, and formats values
 * or extracts the unit suffix from a unit's format string. ToConvertedUnit picks a group member by
 * predicate, instance or abbreviation. It then collects four delegates from IUnitConversion
 * (forward and back, offset-aware and scale-only) and passes them, with the source unit, to
 * ConvertibleDatabaseUnit.ConvertedUnit.
 */
using System;
using System.Linq;
using UnitConversion.Interfaces;
using UnitConversion.Models;
using UnitConversion.Unit;

namespace UnitConversion.Conversion
{
    public static class UnitConversionExt
    {
        /// <summary>
        ///     Converts a <see cref="UnitConversion.Models.MeasurementSystem" /> object to a
        ///     <see cref="UnitConversion.Unit.MeasurementSystem" /> enumeration.
        /// </summary>
        /// <param name="measurementSystem"></param>
        /// <returns>
        ///     If matched, <see cref="UnitConversion.Unit.MeasurementSystem.Metric" /> or
        ///     <see cref="UnitConversion.Unit.MeasurementSystem.English" />, otherwise <see cref="UnitConversion.Unit.MeasurementSystem.NA" />.
        /// </returns>
        public static UnitConversion.Unit.MeasurementSystem MeasurementSystemEnum(this UnitConversion.Models.MeasurementSystem measurementSystem)
        {
            UnitConversion.Unit.MeasurementSystem returnValue = UnitConversion.Unit.MeasurementSystem.NA;
            // The match is exact and case-sensitive; any other name, including "Imperial", gives
            // NA.
            switch (measurementSystem.Name)
            {
                case "Metric":
                    returnValue = UnitConversion.Unit.MeasurementSystem.Metric;
                    break;
                case "English":
                    returnValue = UnitConversion.Unit.MeasurementSystem.English;
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Performs a conversion on a single unit.
        /// </summary>
        /// <param name="unitConversion"></param>
        /// <param name="fromUnit"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static IConvertibleUnit ToConvertedUnit(this IUnitConversion unitConversion, IConvertibleUnit fromUnit, Predicate<IUnit> filter)
        {
            // Takes the first member in group order that passes the filter; no match gives null.
            IUnit toUnit = fromUnit.ConvertibleGroup.Members.Where(u => filter(u)).FirstOrDefault();
            if (toUnit == null)
            {
                return null;
            }
            // Any of these four may be null, for example when the units share no group or the
            // pivot lookup fails. The back functions swap the arguments.
            Func<double, double> convertFunc = unitConversion.GetDoubleConversion(fromUnit, toUnit);
            Func<double, double> convertBackFunc = unitConversion.GetDoubleConversion(toUnit, fromUnit);
            Func<double, double> convertScaleFunc = unitConversion.GetDoubleCoefficient(fromUnit, toUnit);
            Func<double, double> convertScaleBackFunc = unitConversion.GetDoubleCoefficient(toUnit, fromUnit);

            // The target's group is fetched again because members built by
            // UnitConversionCore.GetConvertibleGroup carry an empty group.
            return ConvertibleDatabaseUnit.ConvertedUnit(toUnit.UnitAbbreviation,
                                                  toUnit.Description,
                                                  toUnit.StringFormat,
                                                  unitConversion.GetConvertibleGroup(toUnit),
                                                  toUnit.MeasurementSystem,
                                                  convertFunc,
                                                  convertBackFunc,
                                                  convertScaleFunc,
                                                  convertScaleBackFunc,
                                                  fromUnit);
        }

        public static IConvertibleUnit ToConvertedUnit(this IUnitConversion unitConversion, IConvertibleUnit fromUnit, IUnit toUnit)
        {
            // On interface types == compares references, so toUnit must be the very instance held
            // in fromUnit's group.
            return unitConversion.ToConvertedUnit(fromUnit, u => u == toUnit);
        }

        public static IConvertibleUnit ToConvertedUnit(this IUnitConversion unitConversion, IConvertibleUnit fromUnit, string toUnitAbbreviation)
        {
            // Case-insensitive; a null abbreviation throws once the filter runs on a member.
            return unitConversion.ToConvertedUnit(fromUnit, u => u.UnitAbbreviation.ToLower() == toUnitAbbreviation.ToLower());
        }

        public static string Format(this IConvertibleUnit unit, float value)
        {
            // For example, the format "{0:0.0} kW" with 3.14f gives "3.1 kW".
            return String.Format(unit.StringFormat, value);
        }

        public static string Abbreviation(this IConvertibleUnit unit)
        {
            string abbreviation = string.Empty;
            string stringFormat = unit.StringFormat;
            int startIndex = stringFormat.IndexOf('}');
            if (startIndex <= -1 || startIndex + 1 >= stringFormat.Length)
            {
                abbreviation = string.Empty;
            }
            else
            {
                // Takes the text after the first '}', trimmed: "{0:0.00} psi" gives "psi". No '}',
                // or '}' as the last character, gives an empty string.
                abbreviation = stringFormat.Substring(startIndex + 1).Trim();
            }
            return abbreviation;
        }
    }
}
