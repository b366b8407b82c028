/*
 * Holds one EAS pid's settings on the application side. ConvertCerberusEASPid builds it
 * positionally, and ConvertEASPid reads it back. Id, Type, MinInput, MaxInput and several other
 * values have private setters, while mapping, pullup, unit, map-set, configured and turbo-timer
 * values can be changed after construction. DeepCopy produces an object graph separate from the
 * source, and IsEquivalent compares all twenty values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Devices.Communication.Cerberus.Models.EAS
{
    public class EASPid
    {
        public static readonly string CustomSensorMapId = "custom";

        public DeviceStrings Strings { get; private set; }
        /// <summary>
        /// When built by ConvertCerberusEASPid this may be a deferred query; DeepCopy turns it into
        /// a List.
        /// </summary>
        public IEnumerable<MapPoint> SensorMapping { get; set; }
        public ulong Id { get; private set; }
        public EASEnumType Type { get; private set; }
        public bool New { get; private set; }
        public bool Configured { get; set; }
        public EASPullupType Pullup { get; set; }
        public uint MaxValueCount { get; private set; }
        public string LastUpdate { get; private set; }
        public string Mapset { get; set; }
        public string InputType { get; private set; }
        public string UnitType { get; set; }
        public string Format { get; private set; }
        public float MinInput { get; private set; }
        public float MaxInput { get; private set; }
        public float Alert { get; private set; }
        public uint AlertType { get; private set; }
        public EASTurboTimerType TurboTimerType { get; set; }
        public float TurboTimerValue { get; set; }
        public EASMappingType MappingType { get; set; }

        /// <summary>
        /// Stores every argument as given, with no validation, so the strings object and the
        /// sensorMapping sequence stay shared with the caller.
        /// </summary>
        public EASPid(
            DeviceStrings strings,
            IEnumerable<MapPoint> sensorMapping,
            ulong id,
            EASEnumType type,
            bool isNew,
            bool configured,
            EASPullupType pullup,
            uint maxValueCount,
            string lastUpdate,
            string mapset,
            string inputType,
            string unitType,
            string format,
            float minInput,
            float maxInput,
            float alert,
            uint alertType,
            EASTurboTimerType turboTimerType,
            float turboTimerValue,
            EASMappingType mappingType)
        {
            Strings = strings;
            SensorMapping = sensorMapping;
            Id = id;
            Type = type;
            New = isNew;
            Configured = configured;
            Pullup = pullup;
            MaxValueCount = maxValueCount;
            LastUpdate = lastUpdate;
            Mapset = mapset;
            InputType = inputType;
            UnitType = unitType;
            Format = format;
            MinInput = minInput;
            MaxInput = maxInput;
            Alert = alert;
            AlertType = alertType;
            TurboTimerType = turboTimerType;
            TurboTimerValue = turboTimerValue;
            MappingType = mappingType;
        }

        /// <summary>
        /// Sensor mapping points and the string sets get fresh objects, and a null SensorMapping or
        /// null string stays null. Strings itself must be non-null. Value-type fields are copied as
        /// they are.
        /// </summary>
        public EASPid DeepCopy()
        {
            return new EASPid(
            Strings.DeepCopy(),
            SensorMapping?.Select(x => x.DeepCopy()).ToList(),
            Id,
            Type,
            New,
            Configured,
            Pullup,
            MaxValueCount,
            LastUpdate == null ? null : String.Copy(LastUpdate),
            Mapset == null ? null : String.Copy(Mapset),
            InputType == null ? null : String.Copy(InputType),
            UnitType == null ? null : String.Copy(UnitType),
            Format == null ? null : String.Copy(Format),
            MinInput,
            MaxInput,
            Alert,
            AlertType,
            TurboTimerType,
            TurboTimerValue,
            MappingType);
        }

        /// <summary>
        /// Floats are compared with ==, so a NaN in any float field makes a pid not equivalent even
        /// to itself. Strings are compared by ordinal value. pid and pid.Strings must be non-null.
        /// </summary>
        public bool IsEquivalent(EASPid pid)
        {
            return pid.Strings.IsEquivalent(Strings) &&
            pid.SensorMapping.IsEquivalent(SensorMapping) &&
            pid.Id == Id &&
            pid.Type == Type &&
            pid.New == New &&
            pid.Configured == Configured &&
            pid.Pullup == Pullup &&
            pid.MaxValueCount == MaxValueCount &&
            pid.LastUpdate == LastUpdate &&
            pid.Mapset == Mapset &&
            pid.InputType == InputType &&
            pid.UnitType == UnitType &&
            pid.Format == Format &&
            pid.MinInput == MinInput &&
            pid.MaxInput == MaxInput &&
            pid.Alert == Alert &&
            pid.AlertType == AlertType &&
            pid.TurboTimerType == TurboTimerType &&
            pid.TurboTimerValue == TurboTimerValue &&
            pid.MappingType == MappingType;
        }
    }
}
