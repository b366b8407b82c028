/*
 * Looks up measurement-unit records from the loader by abbreviation, ignoring case, and builds
 * conversion delegates between units that share a convertible group id. Every lookup reloads the
 * records; only the per-group option lists are cached, once, in the constructor. A value is mapped
 * through the source unit's linear coefficient and constant, then inverted through the target's.
 * Higher-level helpers pick the group member in a requested measurement system and fall back to
 * the input abbreviation or value when no such member exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Interfaces;
using UnitConversion.Exceptions;
using UnitConversion.Interfaces;
using UnitConversion.Models;
using UnitConversion.Unit;
using MeasurementSystem = UnitConversion.Unit.MeasurementSystem;
using ConvertibleGroup = UnitConversion.Unit.ConvertibleGroup;

namespace UnitConversion.Conversion
{
    [IOCBinder(typeof(IUnitConversion), IOCBinderPolicy.SingleInterfaceImplementation)]
    public class UnitConversionCore : IUnitConversion
    {
        /// <summary>
        /// Evaluated on each access, so the GlobalUnits setting is read every time rather than
        /// cached.
        /// </summary>
        public MeasurementSystem GlobalMeasurementSystem => GetGlobalMeasurementSystem();
        [IOCProperty]
        private IUnitConversionLoader DataLayer { get; set; }
        /// <summary>
        /// Not assigned in this class; only the failed pivot lookups write to it.
        /// </summary>
        [IOCProperty]
        private ILog Log { get; set; }
        [IOCProperty]
        private IAppSettingsReaderWriter Settings { get; set; }
        /// <summary>
        /// Maps a convertible group id to that group's member units; filled once by the constructor
        /// and never refreshed.
        /// </summary>
        private Dictionary<long?, List<IUnit>> ConvertibleOptionsDictionary { get; set; }

        public UnitConversionCore(IUnitConversionLoader dataLayer)
        {
            DataLayer = dataLayer;
            // The dictionary must exist and DataLayer must be set before this load runs, since
            // LoadConvertibleOptionsDictionary uses both.
            ConvertibleOptionsDictionary = new Dictionary<long?, List<IUnit>>();
            LoadConvertibleOptionsDictionary();
        }

        /// <summary>
        /// Gets the conversion function (method) that will convert between the measurement systems of the fromUnit and the toUnit.
        /// Uses the enum conversion for (TIn) doubles to (TOut) strings, otherwise from (TIn) doubles to (TOut) doubles.
        /// </summary>
        /// <typeparam name="TOut"></typeparam>
        /// <param name="fromType"></param>
        /// <param name="toType"></param>
        /// <returns></returns>
        public Func<TIn, TOut> GetConversion<TIn, TOut>(IUnit fromType, IUnit toType)
        {
            object returnValue = null;
            if (typeof(TIn) == typeof(double) && typeof(TOut) == typeof(string)) // Could potentially switch cases to types instead.
            {
                returnValue = GetEnumConversion(fromType, toType);
            }
            else
            {
                returnValue = GetDoubleConversion(fromType, toType);
            }
            // Outside the double-to-string case, TIn and TOut must both be double: casting a
            // non-null Func<double, double> to any other pair throws InvalidCastException, while a
            // null delegate casts to null.
            return (Func<TIn, TOut>)returnValue;
        }

        public Func<double, double> GetDoubleConversion(IUnit fromType, IUnit toType)
        {
            if (fromType == null || toType == null)
            {
                return null;
            }
            return GetDoubleConversion(fromType.UnitAbbreviation, toType.UnitAbbreviation);
        }

        public Func<double, double> GetDoubleConversion(string fromUnitAbbreviation, string toUnitAbbreviation)
        {
            IEnumerable<MeasurementUnit> measurementUnits = DataLayer.LoadMeasurementUnits();
            // The first record wins on duplicate abbreviations; a null abbreviation throws
            // NullReferenceException here.
            MeasurementUnit fromUnit = measurementUnits.FirstOrDefault(u => u.UnitAbbreviation.ToLower() == fromUnitAbbreviation.ToLower());
            MeasurementUnit toUnit = measurementUnits.FirstOrDefault(u => u.UnitAbbreviation.ToLower() == toUnitAbbreviation.ToLower());
            // For example, two ungrouped units, or units from groups 3 and 5, give null.
            if (fromUnit == null || toUnit == null || fromUnit.ConvertibleGroupId == null || fromUnit.ConvertibleGroupId != toUnit.ConvertibleGroupId) // Happens when converting an unrelated unit, meaning the two units don't have same convertible unit group Id.
            {
                return null;
            }
            MeasurementUnit pivotUnit = null;
            try
            {
                // The group must hold exactly one pivot unit; zero or several make Single throw,
                // which is logged and returned as null.
                pivotUnit = measurementUnits.Single(u => u.ConvertibleGroupId == fromUnit.ConvertibleGroupId && u.IsPivotUnit == true);
            }
            catch (Exception ex)
            {
                Log.ExceptionReport(ex);
                return null;
            }

            if (pivotUnit == null)
            {
                throw new ConversionException(fromUnit.UnitAbbreviation, toUnit.UnitAbbreviation, "No valid pivot unit for conversion");
            }

            // The source value goes through a_from*x + b_from and then through the inverse of the
            // target's form. With from a=2, b=3, to a=4, b=1 and x=5: (10 + 3 - 1) / 4 = 3. The
            // result is rounded to 13 decimals.
            return x => System.Math.Round(((fromUnit.LinearConversion.Coefficient * x) + fromUnit.LinearConversion.Constant - toUnit.LinearConversion.Constant) / toUnit.LinearConversion.Coefficient, 13);
        }

        public Func<double, double> GetDoubleCoefficient(IUnit fromType, IUnit toType)
        {
            if (fromType == null || toType == null)
            {
                return null;
            }
            return GetDoubleCoefficient(fromType.UnitAbbreviation, toType.UnitAbbreviation);
        }

        public Func<double, double> GetDoubleCoefficient(string fromUnitAbbreviation, string toUnitAbbreviation)
        {
            IEnumerable<MeasurementUnit> measurementUnits = DataLayer.LoadMeasurementUnits();
            MeasurementUnit fromUnit = measurementUnits.FirstOrDefault(u => u.UnitAbbreviation.ToLower() == fromUnitAbbreviation.ToLower());
            MeasurementUnit toUnit = measurementUnits.FirstOrDefault(u => u.UnitAbbreviation.ToLower() == toUnitAbbreviation.ToLower());
            if (fromUnit == null || toUnit == null || fromUnit.ConvertibleGroupId == null || fromUnit.ConvertibleGroupId != toUnit.ConvertibleGroupId) // Happens when converting an unrelated unit, meaning the two units don't have same convertible unit group Id.
            {
                return null;
            }
            MeasurementUnit pivotUnit = null;
            try
            {
                pivotUnit = measurementUnits.Single(u => u.ConvertibleGroupId == fromUnit.ConvertibleGroupId && u.IsPivotUnit == true);
            }
            catch (Exception ex)
            {
                Log.ExceptionReport(ex);
                return null;
            }

            if (pivotUnit == null)
            {
                throw new ConversionException(fromUnit.UnitAbbreviation, toUnit.UnitAbbreviation, "No valid pivot unit for conversion");
            }

            // Uses the coefficients only, with no constants and no rounding, so offsets cancel;
            // this suits differences. With from a=2, to a=4 and x=5 the result is 2.5.
            return x => (fromUnit.LinearConversion.Coefficient * x) / toUnit.LinearConversion.Coefficient;
        }

        /// <summary>
        /// Returns a convertible unit, or an unitless convertible unit if no match found.
        /// </summary>
        /// <param name="unitAbbreviation"></param>
        /// <returns></returns>
        public IConvertibleUnit FromUnit(string unitAbbreviation)
        {
            // Returned when no record matches; a null abbreviation throws on ToLower instead.
            IConvertibleUnit returnValue = ConvertibleDatabaseUnit.Unitless();
            MeasurementUnit measurementUnit = DataLayer.LoadMeasurementUnits().FirstOrDefault(mu => mu.UnitAbbreviation.ToLower() == unitAbbreviation.ToLower());
            if (measurementUnit == null)
            {
                return returnValue;
            }
            IConvertibleGroup convertibleGroup = GetConvertibleGroup(unitAbbreviation);
            // Carries the record's own abbreviation casing rather than the caller's.
            return ConvertibleDatabaseUnit.BaseUnit(measurementUnit.UnitAbbreviation,
                                                    measurementUnit.Description,
                                                    measurementUnit.StringFormat,
                                                    convertibleGroup,
                                                    measurementUnit.MeasurementSystem.MeasurementSystemEnum());
        }

        public IConvertibleGroup GetConvertibleGroup(IUnit unit)
        {
            return GetConvertibleGroup(unit.UnitAbbreviation);
        }

        public IConvertibleGroup GetConvertibleGroup(string unitAbbreviation)
        {
            ConvertibleGroup returnValue = new ConvertibleGroup(new IUnit[0]);
            IEnumerable<MeasurementUnit> measurementUnits = DataLayer.LoadMeasurementUnits();
            // A null abbreviation matches nothing, so the empty group is returned.
            MeasurementUnit unit = measurementUnits.FirstOrDefault(mu => mu.UnitAbbreviation.ToLower() == unitAbbreviation?.ToLower());
            if (unit == null)
            {
                return returnValue;
            }
            // The group includes the unit itself. Each member gets an empty nested group, so
            // members do not carry their own group. A unit with a null group id collects every
            // other unit whose group id is also null.
            returnValue = new ConvertibleGroup(measurementUnits.Where(mu => mu.ConvertibleGroupId == unit.ConvertibleGroupId)
                                                               .Select(mu => new DatabaseUnit(mu.UnitAbbreviation,
                                                                                              mu.Description,
                                                                                              mu.StringFormat,
                                                                                              new ConvertibleGroup(new IUnit[0]),
                                                                                              mu.MeasurementSystem.MeasurementSystemEnum()))
                                                               .Cast<IUnit>()
                                                               .ToArray());
            return returnValue;
        }

        /// <summary>
        /// Gets the function to convert a <see cref="double"/> to @<see cref="string"/>.  Used when converting to an enumerated format.
        /// </summary>
        /// <param name="fromType"></param>
        /// <param name="toType"></param>
        /// <returns></returns>
        protected Func<double, string> GetEnumConversion(IUnit fromType, IUnit toType)
        {
            return null;
        }

        private MeasurementSystem GetGlobalMeasurementSystem()
        {
            // The switch compares strings exactly, so any setting other than "Metric" or
            // "Imperial", including a different casing, gives NA; "Imperial" maps to English.
            MeasurementSystem returnValue = MeasurementSystem.NA;
            string globalUnits = Settings.GetSetting(AppSettings.GlobalUnits);
            switch (globalUnits)
            {
                case AppSettings.Metric:
                    returnValue = MeasurementSystem.Metric;
                    break;
                case AppSettings.Imperial:
                    returnValue = MeasurementSystem.English;
                    break;
            }
            return returnValue;
        }

        public IUnit GetDatabaseUnit(string unitAbbreviation)
        {
            IEnumerable<MeasurementUnit> measurementUnits = DataLayer.LoadMeasurementUnits();
            string normalizedUnitAbbreviation = unitAbbreviation?.ToLower();
            MeasurementUnit measurementUnit = measurementUnits.FirstOrDefault(mu => mu.UnitAbbreviation.ToLower() == normalizedUnitAbbreviation);
            if (measurementUnit == null)
            {
                // An unknown abbreviation falls back to the record abbreviated exactly "NA". If
                // that record is also missing, the constructor call below throws
                // NullReferenceException.
                measurementUnit = measurementUnits.FirstOrDefault(mu => mu.UnitAbbreviation == "NA");
            }

            IConvertibleGroup convertibleGroup = GetConvertibleGroup(unitAbbreviation);

            // Keeps the caller's abbreviation string even when the NA fallback was used, so the
            // group looked up above is empty for an unknown abbreviation.
            return new DatabaseUnit(unitAbbreviation,
                                   measurementUnit.Description,
                                   measurementUnit.StringFormat,
                                   convertibleGroup,
                                   measurementUnit.MeasurementSystem.MeasurementSystemEnum());
        }

        private void LoadConvertibleOptionsDictionary()
        {
            // Dictionary.Add throws on a repeated key, so this sequence must yield one unit per
            // group id.
            foreach (MeasurementUnit unit in DataLayer.LoadMeasurementUnits().Where(x => x.ConvertibleGroupId.HasValue).Distinct((MeasurementUnit x) => x.ConvertibleGroupId))
            {
                ConvertibleOptionsDictionary.Add(unit.ConvertibleGroupId, GetConvertibleGroup(unit.UnitAbbreviation).Members.ToList());
            }
        }

        public List<IUnit> GetConvertibleOptions(string unitAbbreviation)
        {
            MeasurementUnit unit = DataLayer.LoadMeasurementUnits().FirstOrDefault(mu => mu.UnitAbbreviation.ToLower() == unitAbbreviation?.ToLower());
            if (unit == null)
            {
                return null;
            }
            if (unit.ConvertibleGroupId.HasValue && ConvertibleOptionsDictionary.ContainsKey(unit.ConvertibleGroupId)) 
            {
                // Returns the cached list instance itself, so a caller that modifies it changes
                // what later calls return.
                return ConvertibleOptionsDictionary[unit.ConvertibleGroupId];
            }
            return null;
        }

        public IUnit GetMeasurementSystemUnit(string fromUnitAbbreviation, MeasurementSystem toUnit)
        {
            List<IUnit> fromUnits = GetConvertibleOptions(fromUnitAbbreviation);
            IEnumerable<IUnit> fromUnitsFilter = fromUnits?.Where(o => o.MeasurementSystem.Equals(toUnit));
            // Null only when there are no options. Otherwise the first member in group order with
            // the requested system is returned, or null if none has it.
            if (fromUnitsFilter == null)
            {
                return null;
            }
            return fromUnitsFilter.FirstOrDefault();
        }

        public string ConvertUnitAbbreviation(MeasurementSystem toUnit, string fromUnitAbbreviation)
        {
            IUnit unit = GetMeasurementSystemUnit(fromUnitAbbreviation, toUnit);
            if (unit == null)
            {
                return fromUnitAbbreviation;
            }
            return unit.UnitAbbreviation;
        }

        public double ConvertValueToDesiredMeasurementSystemUnit(MeasurementSystem toUnit, double fromValue, string fromUnitAbbreviation)
        {
            IUnit fromUnit = this.GetDatabaseUnit(fromUnitAbbreviation);
            IUnit targetUnit = this.GetMeasurementSystemUnit(fromUnitAbbreviation, toUnit);
            // A null target or a failed conversion leaves the value unchanged. When the target is
            // the same unit, the formula returns the value rounded to 13 decimals.
            var conversion = GetDoubleConversion(fromUnit, targetUnit);
            if (conversion == null)
            {
                return fromValue;
            }
            return conversion.Invoke(fromValue);
        }
    }
}
