/*
 * Builds linear unit-conversion functions from the measurement-unit table supplied by the loader,
 * and describes units and their convertible groups. Each lookup reloads the units from DataLayer.
 * Two units are convertible only when they share a non-null ConvertibleGroupId and that group
 * holds exactly one pivot unit. A value times a unit's coefficient plus its constant gives the
 * pivot-unit value, which is then mapped back through the target unit's coefficient and constant.
 * The global measurement system is read from the application settings on every access.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;

using Common;
using Common.Interfaces;

using DataAcquisition.Interfaces;
using DataAcquisition.DaqTransformers.Unit;
using DataAcquisition.Models;
using DataAcquisition.Exceptions;
using MeasurementSystem = DataAcquisition.DaqTransformers.Unit.MeasurementSystem;

namespace DataAcquisition.UnitConversion
{
    [IOCBinder(typeof(IUnitConversion), IOCBinderPolicy.InstancePerDependency)]
    public class UnitConversionCore : IUnitConversion
    {
        [IOCProperty]
        private IUnitConversionLoader DataLayer { get; set; }

        [IOCProperty]
        private ILog Log { get; set; }
        [IOCProperty]
        private IAppSettingsReaderWriter Settings { get; set; }

        public MeasurementSystem GlobalMeasurementSystem { get { return GetGlobalMeasurementSystem(); } }

        /// <summary>
        /// Only double to double gets a real function, because GetEnumConversion returns null. For
        /// any other type pair, a non-null Func&lt;double, double&gt; fails the cast with
        /// InvalidCastException.
        /// </summary>
        public Func<TIn, TOut> GetConversion<TIn, TOut>(IUnit fromType, IUnit toType) {
            object func = null;
            // Support for string conversion in addition to double.
            if (typeof(TIn) == typeof(double) && typeof(TOut) == typeof(string))
            {
                func = GetEnumConversion(fromType, toType);
            }
            else 
            {
                func = GetDoubleConversion(fromType, toType);
            }
            return (Func<TIn, TOut>)func;
        }
        


        public Func<double, double> GetDoubleConversion(IUnit fromType, IUnit toType) {
            if (fromType == null || toType == null) return null;
            return GetDoubleConversion(fromType.UnitAbbreviation, toType.UnitAbbreviation);
        }

        /// <summary>
        /// Abbreviations match case-sensitively here, unlike in FromUnit and GetConvertibleGroup.
        /// </summary>
        public Func<double, double> GetDoubleConversion(string fromUnitAbbreviation, string toUnitAbbreviation) {
            var units = this.DataLayer.LoadMeasurementUnits();
            var fromUnit = units.FirstOrDefault(u => u.UnitAbbreviation == fromUnitAbbreviation);
            var toUnit = units.FirstOrDefault(u => u.UnitAbbreviation == toUnitAbbreviation);
            // Null is returned for an unknown abbreviation, a unit with no group, or units in
            // different groups.
            if (fromUnit == null || toUnit == null || fromUnit.ConvertibleGroupId == null || fromUnit.ConvertibleGroupId != toUnit.ConvertibleGroupId)
            {
                return null;
            }
            MeasurementUnit pivotUnit = null;
            try
            {
                // Single throws when the group has zero pivot units or more than one; the
                // exception is logged and the method returns null.
                pivotUnit = units.Single(u => u.ConvertibleGroupId == fromUnit.ConvertibleGroupId && u.IsPivotUnit);
            }
            catch (Exception e)
            {
                Log.ExceptionReport(e);
                return null;
            }
            if (pivotUnit == null)
            {
                throw new ConversionException(fromUnit.UnitAbbreviation, toUnit.UnitAbbreviation, "No valid pivot unit for conversion");
            }
            // The pivot unit only has to exist; the formula uses only the two units' own
            // coefficients and constants. Example: from coefficient 2 and constant 10, to
            // coefficient 4 and constant 2, x = 5 gives a pivot value of 20, then (20 - 2) / 4 =
            // 4.5.
            return (x) => ((fromUnit.LinearConversion.Coefficient * x) + fromUnit.LinearConversion.Constant - toUnit.LinearConversion.Constant) / toUnit.LinearConversion.Coefficient;
        }

        public Func<double, double> GetDoubleCoefficient(IUnit fromType, IUnit toType) {
            if (fromType == null || toType == null) return null;
            return GetDoubleCoefficient(fromType.UnitAbbreviation, toType.UnitAbbreviation);
        }

        public Func<double, double> GetDoubleCoefficient(string fromUnitAbbreviation, string toUnitAbbreviation) {
            var units = this.DataLayer.LoadMeasurementUnits();
            var fromUnit = units.FirstOrDefault(u => u.UnitAbbreviation == fromUnitAbbreviation);
            var toUnit = units.FirstOrDefault(u => u.UnitAbbreviation == toUnitAbbreviation);
            if (fromUnit == null || toUnit == null || fromUnit.ConvertibleGroupId == null || fromUnit.ConvertibleGroupId != toUnit.ConvertibleGroupId)
            {
                return null;
            }
            MeasurementUnit pivotUnit = null;
            try
            {
                pivotUnit = units.Single(u => u.ConvertibleGroupId == fromUnit.ConvertibleGroupId && u.IsPivotUnit);
            }
            catch (Exception e)
            {
                Log.ExceptionReport(e);
                return null;
            }
            if (pivotUnit == null)
            {
                throw new ConversionException(fromUnit.UnitAbbreviation, toUnit.UnitAbbreviation, "No valid pivot unit for conversion");
            }
            // Constants are dropped, so this scales differences or rates. Example: coefficient 2
            // to coefficient 4 maps 5 to 2.5.
            return (x) => ((fromUnit.LinearConversion.Coefficient * x)/ toUnit.LinearConversion.Coefficient);
        }

        public IConvertibleUnit FromUnit(string unitAbbreviation) {
            IConvertibleUnit unitless = ConvertibleDatabaseUnit.Unitless();
            // Case-insensitive lookup; an unknown abbreviation gives the unitless unit instead of
            // null.
            MeasurementUnit unit = DataLayer.LoadMeasurementUnits().FirstOrDefault((mu) => mu.UnitAbbreviation.ToLower() == unitAbbreviation.ToLower());
            if (unit == null)
            { 
                return unitless; 
            }
            // The group is resolved again from the same abbreviation, which reloads the unit
            // table.
            IConvertibleGroup group = GetConvertibleGroup(unitAbbreviation);
            return ConvertibleDatabaseUnit.BaseUnit(unit.UnitAbbreviation,
                                          unit.Description,
                                          unit.StringFormat,
                                          group,
                                          unit.MeasurementSystem.MeasurementSystemEnum());
        }

        public IConvertibleGroup GetConvertibleGroup(IUnit unit) {
            return GetConvertibleGroup(unit.UnitAbbreviation);
        }

        public IConvertibleGroup GetConvertibleGroup(string unitAbbreviation) {
            ConvertibleGroup convertUnit = new ConvertibleGroup();
            IEnumerable<MeasurementUnit> units = this.DataLayer.LoadMeasurementUnits();
            MeasurementUnit unit = units.FirstOrDefault((mu) => mu.UnitAbbreviation.ToLower() == unitAbbreviation.ToLower());
            if (unit == null) { 
                // An unknown abbreviation yields an empty group rather than null.
                return convertUnit; 
            }
            // Members are the other units sharing the group id, with the unit itself excluded by
            // its id. Each member carries an empty group of its own. If the unit's group id is
            // null, every other unit with a null id is included.
            convertUnit = new ConvertibleGroup(units.Where((mu) => mu.ConvertibleGroupId == unit.ConvertibleGroupId && mu.MeasurementUnitId != unit.MeasurementUnitId).Select((mu) => new DatabaseUnit(mu.UnitAbbreviation, mu.Description, mu.StringFormat, new ConvertibleGroup(), mu.MeasurementSystem.MeasurementSystemEnum())).Cast<IUnit>().ToArray());
            return convertUnit;
        }

        protected Func<double, string> GetEnumConversion(IUnit fromType, IUnit toType) {
            return null;
        }

        private MeasurementSystem GetGlobalMeasurementSystem()
        {
            // "Metric" maps to Metric and "Imperial" maps to English; any other value, including a
            // missing setting, leaves NA.
            var globalUnits = Settings.GetSetting("GlobalUnits");
            MeasurementSystem globalMeasurementSystem = MeasurementSystem.NA;
            switch (globalUnits)
            {
                case "Metric":
                    globalMeasurementSystem = MeasurementSystem.Metric;
                    break;
                case "Imperial":
                    globalMeasurementSystem = MeasurementSystem.English;
                    break;
            }

            return globalMeasurementSystem;
        }
    }
}
