/*
 * Customizes Json.NET for calibration data. CreateProperty keeps unit data out of the output and
 * orders Id, then KeyColumn and ValueColumn, ahead of Value and Values. CalItemReferenceResolver
 * keys calibration items by their Id, so an item seen again is written as a reference and resolved
 * back to the same object on read.
 */
using System;
using System.Collections.Generic;
using Calibrations.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace PowerCal.Tunes
{
    internal class CalibrationContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Returns the default contract unchanged.
        /// </summary>
        protected override JsonContract CreateContract(Type objectType)
        {
            JsonContract contract = base.CreateContract(objectType);

            return contract;
        }

        protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            if ((property.DeclaringType == typeof(Calibrations.CalibrationItems.Units.CalibrationUnit))||
                property.PropertyName == "Units")
            {
                // ShouldSerialize affects only writing; these properties are still read if present
                // in the input.
                property.ShouldSerialize = instance =>
                {
                    return false;
                };
            }
            else if ((property.PropertyName == "Value") || (property.PropertyName == "Values"))
            {
                // Value and Values get the highest possible Order, so they sort after every
                // property with a lower Order.
                property.Order = Int32.MaxValue;
            }
            else if (property.PropertyName == "Id")
            {                        
                // Id gets Order -2, placing it ahead of KeyColumn and ValueColumn at -1.
                property.Order = -2;
            }
            else if ((property.PropertyName == "KeyColumn") || (property.PropertyName == "ValueColumn"))
            {
                property.Order = -1;
            }
            return property;
        }

    }

    /// <summary>
    /// One instance holds a map from Id to item; every serializer given the same instance shares
    /// it.
    /// </summary>
    public class CalItemReferenceResolver : IReferenceResolver
    {
        private Dictionary<string, ICalibrationItem> _references;

        public CalItemReferenceResolver()
        {
            _references = new Dictionary<string, ICalibrationItem>();
        }

        public void AddReference(object context, string reference, object value)
        {
            if (value is ICalibrationItem)
            {
                // Values that are not calibration items are not stored; a reused reference string
                // overwrites the earlier entry.
                _references[reference] = (ICalibrationItem)value;
            }
        }

        public string GetReference(object context, object value)
        {
            if (value is ICalibrationItem)
            {
                ICalibrationItem calItem = (ICalibrationItem)value;
                // Registers the item under its Id as a side effect, so a later IsReferenced call
                // for any item with that Id returns true and it is written as a reference.
                _references[calItem.Id] = calItem;
                return calItem.Id;
            }
            return value.ToString(); // no reference necessary
        }

        public bool IsReferenced(object context, object value)
        {
            if (value is ICalibrationItem)
            {
                ICalibrationItem calItem = (ICalibrationItem)value;
                // Matches by Id, not by object identity; two distinct items with the same Id count
                // as one.
                return _references.ContainsKey(calItem.Id);
            }
            return false;
        }

        public object ResolveReference(object context, string reference)
        {
            ICalibrationItem value = null;
            // An unknown reference returns null.
            _references.TryGetValue(reference, out value);
            return value;
        }
    }
}
