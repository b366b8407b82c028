using System;
using System.Collections.Generic;
using System.Linq;
using DataAcquisition.DaqTransformers.Unit;
using DataAcquisition.DaqTransformers.Convertible;
using DataAcquisition.Interfaces;
using DataAcquisition.Models;
using UnitConversion.Interfaces;
using UnitConversion.Unit;

namespace DataAcquisition.DaqTransformers.Extensions
{
    /// <summary>
    /// Provides functionalities to identify compatible conversions of pids,  cast their values between units and measurement systems.
    /// </summary>
    public static class PidConversionExtensions
    {
        /// <summary>
        /// Returns a conversion from the pid to the first matching destination type predicate
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="isDesiredUnitTypeFunc"></param>
        /// <returns></returns>
        public static IPid AsConvertedToUnit(this IPid pid, Func<IUnit, bool> isDesiredUnitTypeFunc)
        {
            var unitTypeMetaData = pid.GetTypedMetadata<UnitTypeMetadata>();
            if (unitTypeMetaData == null)
            {
                // the pid doesn't have any unit associated to it.
                return null;
            }

            _ = pid is ConvertedPid convertedPid ? convertedPid.CurrentUnitType : unitTypeMetaData.DefaultUnitType;

            // we have a converible pid
            var conversionGroup = GetConversionGroup(pid);            

            if (conversionGroup == null)
            {
                return null;
            }

            var unitMatch = conversionGroup.FirstOrDefault((cp) => { return isDesiredUnitTypeFunc.Invoke(cp.CurrentUnitType()); });            

            if (unitMatch == null)
            {
                return null;
            }

            return unitMatch; // return the unit type we are currently using since it is perfect        
        }     

        /// <summary>
        /// Returns the unit the specified pid is currently in
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static IUnit CurrentUnitType(this IPid pid)
        {           
            var unitTypeMetaData = pid.GetTypedMetadata<UnitTypeMetadata>();
            if (unitTypeMetaData == null)
            {
                return null;
            }            

            return pid is ConvertedPid convertedPid ? convertedPid.CurrentUnitType : unitTypeMetaData.DefaultUnitType;
        }

        /// <summary>
        /// Attempts to retrieve a converted pid unit with the desired measurement system - prefers units based on the preferred unit metadata for the requested system.
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="measurementSystem"></param>
        /// <returns></returns>
        public static IUnit UnitsForMeasurementSystem(this IPid pid, MeasurementSystem measurementSystem)
        {
            var rval = pid.CurrentUnitType(); // set a default value of the source value

            // firstly try and get unit for measurement system preferred by the pid itself
            var preferredUnit = pid.PreferredUnitForSystem(measurementSystem);
            rval = preferredUnit ?? rval;

            // if no preferred unit, get the first compatible unit
            if (preferredUnit is null)
            {
                var firstOrDefaultUnit = pid.FirstUnitForSystem(measurementSystem);
                rval = firstOrDefaultUnit ?? rval;
            }
            return rval;
        }

        /// <summary>
        /// Retrieves the first unit on for a specific measurement system, includes orginal unit if its system matches.
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="measurementSystem"></param>
        /// <returns></returns>
        public static IUnit FirstUnitForSystem(this IPid pid, MeasurementSystem measurementSystem)
        {
            var conversionGroup = GetConversionGroup(pid);

            if (conversionGroup == null)
            {                
                return null;
            }

            return conversionGroup.Where((p) => p.CurrentUnitType().MeasurementSystem == measurementSystem).Select(p => p.CurrentUnitType()).FirstOrDefault();            
        }

        /// <summary>
        /// Retrieves the preferred unit type for a specific measurement system, only retrieves from the priginal source value.
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="measurementSystem"></param>
        /// <returns></returns>
        public static IUnit PreferredUnitForSystem(this IPid pid, MeasurementSystem measurementSystem)
        {
            var keyToPrefer = pid.GetTypedMetadata<ScalarMetadata>();
           
            if(keyToPrefer == null)
            {
                return null;
            }
           
            string preferredUnitAbbreviation = null;  


            if (keyToPrefer.PreferredUnitForSystem == null || !keyToPrefer.PreferredUnitForSystem.TryGetValue(measurementSystem.ToString(), out preferredUnitAbbreviation))
            {
                return null;
            }

            var conversionGroup = GetConversionGroup(pid);

            if (conversionGroup == null)
            {
                return null;
            }
            
            return conversionGroup.Where((p) => (p.CurrentUnitType().UnitAbbreviation).ToLower() == preferredUnitAbbreviation.ToLower()).Select(p => p.CurrentUnitType()).FirstOrDefault();
        }

        /// <summary>
        /// Converts a scalar value in a pid's unit to the equivalent value in another compatible pid's unit, or returns the value as-is on failure.
        /// </summary>
        /// <param name="fromPid"></param>
        /// <param name="toPid"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double ScalarValueAsConverted(this IPid fromPid, IPid toPid, double value)
        {            
            var fromUnitType = fromPid.CurrentUnitType();
            var toUnitType = toPid.CurrentUnitType();

            var conversionFunction = ConversionStatic.GetDoubleConversion(fromUnitType, toUnitType);

            if (conversionFunction != null)
            {
                return conversionFunction(value);
            }

            return value; // not a compatible unit, just return            
        }

        /// <summary>
        /// Returns the associated conversion group for a specified pid.
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        private static IEnumerable<IPid> GetConversionGroup(IPid pid)
        {
            var conversionMetaData = pid.GetTypedMetadata<CachedConvertedPidsMetadata>();

            if (conversionMetaData == null)
            {
                return null;
            }

            return (new[] { pid is ConvertedPid ? ((ConvertedPid)pid).Source : pid }).Union(conversionMetaData.Conversions.Cast<IPid>()); // use the orginal source pid and the conservative list unless we don't have one            
        }

        /// <summary>
        /// Returns the minimum value of a scalarMetadata in a converted pid's current unit type.
        /// </summary>
        /// <param name="scalarMetaData"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static double ScalarMinAsConverted(this ScalarMetadata scalarMetaData,IPid pid)
        {
            var convertedPid = pid is ConvertedPid ? (ConvertedPid)pid : null;
            if(convertedPid == null)
            {
                return scalarMetaData.MinimumValue;
            }
            return convertedPid.ConversionFunc(scalarMetaData.MinimumValue);
        }

        /// <summary>
        /// Returns the maximum value of a scalarMetadata in a converted pid's current unit type.
        /// </summary>
        /// <param name="scalarMetaData"></param>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static double ScalarMaxAsConverted(this ScalarMetadata scalarMetaData, IPid pid)
        {
            var convertedPid = pid is ConvertedPid ? (ConvertedPid)pid : null;
            if (convertedPid == null)
            {
                return scalarMetaData.MaximumValue;
            }
            return convertedPid.ConversionFunc(scalarMetaData.MaximumValue);
        }

        /// <summary>
        /// Formats the sample value according to the unit metadata format string
        /// </summary>
        /// <param name="sample"></param>
        /// <returns></returns>
        public static string FormatValueAsConverted(this DaqSample<double> sample)
        {
            var formatString = sample.Pid.GetMetadataOfBaseType<UnitTypeMetadata>().FormatString;
            var formatStringSplit = formatString.Split('}');
            if (formatStringSplit.Count() > 0)
            {
                formatString = formatStringSplit[0] + "}"; // grab up to the first closing brace for metadata that is formatted incorrectly
            }

            try
            {
                return string.Format(formatString, sample.Value);
            }
            catch (Exception)
            {
                return sample.Value.ToString(); // use a default format if the format itself doesn't work
            }                        
        }

        /// <summary>
        /// Formats the value according to the unit metadata format string
        /// </summary>
        /// <param name="unitTypeMetaData"></param>
        /// <param name="sampleValue"></param>
        /// <returns></returns>
        public static string FormatValueAsConverted(this UnitTypeMetadata unitTypeMetaData, double sampleValue)
        {
            var formatString = unitTypeMetaData.FormatString;
            var formatStringSplit = formatString.Split('}');
            if (formatStringSplit.Count() > 0)
            {
                formatString = formatStringSplit[0] + "}"; // grab up to the first closing brace for metadata that is formatted incorrectly
            }

            try
            {
                return string.Format(formatString, sampleValue);
            }
            catch (Exception)
            {
                return sampleValue.ToString(); // use a default format if the format itself doesn't work
            }
        }
    }
}
