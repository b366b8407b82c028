/*
 * Extension helpers for unit conversion: mapping a model measurement system to the enum, building
 * a converted unit, and formatting values with a unit's format string. Every ToConvertedUnit
 * overload funnels into the predicate version. That version picks the target only from the source
 * unit's group members, so a target outside the group gives null. The converted unit wraps forward
 * and backward conversion and coefficient functions obtained from the IUnitConversion.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.ComponentModel.Composition;

using Common;
using Common.Interfaces;

using DataAcquisition.Extensions;
using DataAcquisition.Exceptions;
using DataAcquisition.Interfaces;
using DataAcquisition.Models;
using DataAcquisition.DaqTransformers.Unit;
using MeasurementSystem = DataAcquisition.DaqTransformers.Unit.MeasurementSystem;

namespace DataAcquisition.UnitConversion
{
    /// <summary>
    /// Provides a number of extensions to the IUnitConversion, most of which help
    /// clients convert from one unit to another.
    /// </summary>
    public static class UnitConversionExt
    {
        public static MeasurementSystem MeasurementSystemEnum(this DataAcquisition.Models.MeasurementSystem measurementSystem)
        {
            MeasurementSystem eMeasurementSystem = MeasurementSystem.NA;
            // Only the names "Metric" and "English" are recognised, case-sensitively; any other
            // name yields NA.
            switch (measurementSystem.Name)
            {
                case "Metric":
                    eMeasurementSystem = MeasurementSystem.Metric;
                    break;
                case "English":
                    eMeasurementSystem = MeasurementSystem.English;
                    break;
            }
            return eMeasurementSystem;
        }
        public static IConvertibleUnit ToConvertedUnit(this IUnitConversion unitConversion,
                                                       IConvertibleUnit fromUnit,
                                                       Predicate<IUnit> filter)
        {
            // Find a unit that matches my search
            var unit = fromUnit.ConvertibleGroup.Members.Where(u => filter(u)).FirstOrDefault();

            // When no group member matches the filter, no conversion functions are built.
            if (unit == null)
                return null;

            // Fetch the functions to 'cast' the values from fromType to toType
            Func<double, double> convert = unitConversion.GetDoubleConversion(fromUnit, unit);
            // Each of these four functions is null when the abbreviations don't resolve to one
            // group with a single pivot unit, and ConvertedUnit receives those nulls as they are.
            Func<double, double> backConvert = unitConversion.GetDoubleConversion(unit, fromUnit);
            Func<double, double> coefficient = unitConversion.GetDoubleCoefficient(fromUnit, unit);
            Func<double, double> backCoefficient = unitConversion.GetDoubleCoefficient(unit, fromUnit);

            // Build a wrapped unit to output
            return ConvertibleDatabaseUnit.ConvertedUnit(unit.UnitAbbreviation, unit.Description, unit.StringFormat,
                                                         unitConversion.GetConvertibleGroup(unit),
                                                         unit.MeasurementSystem,
                                                         convert, backConvert, coefficient, backCoefficient, fromUnit);
        }

        public static IConvertibleUnit ToConvertedUnit(this IUnitConversion unitConversion,
                                                       IConvertibleUnit fromUnit,
                                                       IUnit toUnit)
        {
            // For interface-typed operands, == compares references, so toUnit must be the very
            // instance held in the group's members.
            return unitConversion.ToConvertedUnit(fromUnit, (u) => u == toUnit);
        }

        public static IConvertibleUnit ToConvertedUnit(this IUnitConversion unitConversion,
                                                       IConvertibleUnit fromUnit,
                                                       string toUnitAbbreviation)
        {
            // Abbreviations are compared case-insensitively.
            return unitConversion.ToConvertedUnit(fromUnit, (u) => u.UnitAbbreviation.ToLower() == toUnitAbbreviation.ToLower());
        }

        /// <summary>
        /// Create a string representing a value with the unit.
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string Format(this IConvertibleUnit unit, float value)
        {
            // StringFormat is a composite format string whose placeholder receives the value.
            return String.Format(unit.StringFormat, value);
        }

        public static string Abbreviation(this IConvertibleUnit unit)
        {
            string result = String.Empty;
            string inputString = unit.StringFormat;
            // The abbreviation is the trimmed text after the first '}'. For example, "{0:F1} kPa"
            // gives "kPa". With no brace, or nothing after it, the result is empty.
            int temp = inputString.IndexOf('}');
            if (temp <= -1 || temp + 1 >= inputString.Length)
            {
                result = String.Empty;
            }
            else
            {
                result = inputString.Substring(temp + 1).Trim();
            }
            return result;
        }

    }
}
