/*
 * Converts EAS device data in both directions between the Cerberus serialization types, referenced
 * by bare name, and the application models reached through the EASModels alias. The
 * ConvertCerberus* methods read toward the models, and the Convert* methods write back. Each
 * composite converter calls the enum, string-set and map-point converters for its members, working
 * from device down to pid, strings and map points. Enum values are matched by member name, not by
 * numeric value, and any value outside the listed members throws. All methods are static and hold
 * no state.
 */
using System;
using System.Linq;
using EASModels = Devices.Communication.Cerberus.Models.EAS;

namespace Devices.Communication.Cerberus.Adapters
{
    public class EASAdapter
    {
        /// <summary>
        /// Matching by name keeps the result independent of either enum's numeric values. A value
        /// outside the eleven listed members, such as an integer cast to the enum, reaches default
        /// and throws a plain Exception.
        /// </summary>
        public static EASModels.EASEnumType ConvertCerberusEASEnumType(EASEnumType cerberusEASEnum)
        {
            switch (cerberusEASEnum)
            {
                case EASEnumType.EAS_CNG: return EASModels.EASEnumType.EAS_CNG;
                case EASEnumType.EAS_EGT: return EASModels.EASEnumType.EAS_EGT;
                case EASEnumType.EAS_G5VS: return EASModels.EASEnumType.EAS_G5VS;
                case EASEnumType.EAS_JAB: return EASModels.EASEnumType.EAS_JAB;
                case EASEnumType.EAS_O2: return EASModels.EASEnumType.EAS_O2;
                case EASEnumType.EAS_PS: return EASModels.EASEnumType.EAS_PS;
                case EASEnumType.EAS_RVR: return EASModels.EASEnumType.EAS_RVR;
                case EASEnumType.EAS_SOTF: return EASModels.EASEnumType.EAS_SOTF;
                case EASEnumType.EAS_TSP: return EASModels.EASEnumType.EAS_TSP;
                case EASEnumType.EAS_TT: return EASModels.EASEnumType.EAS_TT;
                case EASEnumType.EAS_UNKNOWN: return EASModels.EASEnumType.EAS_UNKNOWN;
                default:
                    throw new Exception("Cannot convert unknown EASEnumType.");
            }
        }

        /// <summary>
        /// Only EASMappingVoltage and EASMappingResitive convert. Any other value throws, which
        /// also aborts ConvertCerberusMapSet or ConvertCerberusEASPid when they call this.
        /// </summary>
        public static EASModels.EASMappingType ConvertCerberusEASMappingType(EASMappingType cerbEASMappingType)
        {
            switch (cerbEASMappingType)
            {
                case EASMappingType.EASMappingVoltage: return EASModels.EASMappingType.EASMappingVoltage;
                case EASMappingType.EASMappingResitive: return EASModels.EASMappingType.EASMappingResitive;
                default:
                    throw new Exception("Cannot convert unknown EASMappingType.");
            }
        }

        /// <summary>
        /// Three pullup members convert; any other value throws and aborts the map-set or pid
        /// conversion that called this.
        /// </summary>
        public static EASModels.EASPullupType ConvertCerberusEASPullupType(EASPullupType cerbEASPullupType)
        {
            switch (cerbEASPullupType)
            {
                case EASPullupType.EASPullupNone: return EASModels.EASPullupType.EASPullupNone;
                case EASPullupType.EASPullup10K: return EASModels.EASPullupType.EASPullup10K;
                case EASPullupType.EASPullup1K: return EASModels.EASPullupType.EASPullup1K;
                default:
                    throw new Exception("Cannot convert unknown EASPullupType.");
            }
        }

        /// <summary>
        /// Covers the three turbo-timer members; an unmatched value throws and aborts
        /// ConvertCerberusEASPid.
        /// </summary>
        public static EASModels.EASTurboTimerType ConvertCerberusEASTurboTimerType(EASTurboTimerType cerbEASTurboTimerType)
        {
            switch (cerbEASTurboTimerType)
            {
                case EASTurboTimerType.EASTurboTimerEGT: return EASModels.EASTurboTimerType.EASTurboTimerEGT;
                case EASTurboTimerType.EASTurboTimerNone: return EASModels.EASTurboTimerType.EASTurboTimerNone;
                case EASTurboTimerType.EASTurboTimerTime: return EASModels.EASTurboTimerType.EASTurboTimerTime;
                default:
                    throw new Exception("Cannot convert unknown EASTurboTimerType.");
            }
        }

        /// <summary>
        /// Passes the four fields to the model constructor positionally, in the order long name,
        /// short name, description, valid. cerbStringSet must be non-null.
        /// </summary>
        public static EASModels.StringSet ConvertCerberusStringSet(StringSet cerbStringSet)
        {
            return new EASModels.StringSet(cerbStringSet.LongName, cerbStringSet.ShortName, cerbStringSet.Description, cerbStringSet.Valid);
        }

        /// <summary>
        /// Both the default and the user string sets are converted, so both must be present on the
        /// input.
        /// </summary>
        public static EASModels.DeviceStrings ConvertCerberusDeviceStrings(DeviceStrings cerbDeviceStrings)
        {
            return new EASModels.DeviceStrings(ConvertCerberusStringSet(cerbDeviceStrings.DefaultStrings), ConvertCerberusStringSet(cerbDeviceStrings.UserStrings));
        }

        public static EASModels.MapPoint ConvertCerberusMapPoint(MapPoint cerbMapPoint)
        {
            return new EASModels.MapPoint()
            {
                Input = cerbMapPoint.Input,
                Output = cerbMapPoint.Output,
            };
        }

        /// <summary>
        /// SensorMapping must be non-null here because Select is called on it directly. The result
        /// is a deferred query that reconverts the points on every enumeration. The Cerberus
        /// MapSet1 value becomes MapSetId.
        /// </summary>
        public static EASModels.EASMapSet ConvertCerberusMapSet(MapSet cerbMapSet)
        {
            return new EASModels.EASMapSet()
            {
                Alert = cerbMapSet.Alert,
                AlertType = cerbMapSet.AlertType,
                Description = cerbMapSet.Description,
                MappingType = ConvertCerberusEASMappingType(cerbMapSet.MappingType),
                MapSetId = cerbMapSet.MapSet1,
                Name = cerbMapSet.Name,
                Pullup = ConvertCerberusEASPullupType(cerbMapSet.Pullup),
                SensorMapping = cerbMapSet.SensorMapping.Select(ConvertCerberusMapPoint),
                Unit = cerbMapSet.Unit,
            };
        }

        public static EASModels.EASPid ConvertCerberusEASPid(EASPid cerbEASPid)
        {
            // Arguments are positional and must stay in the EASPid constructor's parameter order.
            // Swapping two values of the same type, such as MinInput and MaxInput or InputType and
            // UnitType, would still compile and would silently mix them up. A null SensorMapping
            // stays null instead of throwing.
            var easPid = new EASModels.EASPid(
                ConvertCerberusDeviceStrings(cerbEASPid.Strings),
                cerbEASPid.SensorMapping?.Select(x => ConvertCerberusMapPoint(x)),
                cerbEASPid.Id,
                ConvertCerberusEASEnumType(cerbEASPid.Type),
                cerbEASPid.New,
                cerbEASPid.Configured,
                ConvertCerberusEASPullupType(cerbEASPid.Pullup),
                cerbEASPid.MaxValueCount,
                cerbEASPid.LastUpdate,
                cerbEASPid.mapset,
                cerbEASPid.InputType,
                cerbEASPid.UnitType,
                cerbEASPid.Format,
                cerbEASPid.MinInput,
                cerbEASPid.MaxInput,
                cerbEASPid.Alert,
                cerbEASPid.AlertType,
                ConvertCerberusEASTurboTimerType(cerbEASPid.TurboTimerType),
                cerbEASPid.TurboTimerValue,
                ConvertCerberusEASMappingType(cerbEASPid.MappingType)
            );

            return easPid;
        }

        /// <summary>
        /// Pids is left as a deferred query, so each enumeration of the returned device's Pids runs
        /// ConvertCerberusEASPid again and yields new EASPid objects. A null Pids array makes
        /// Select throw.
        /// </summary>
        public static EASModels.EASDevice ConvertCerberusEASDevice(Device cerbDevice)
        {
            return new EASModels.EASDevice(
                    cerbDevice.Configured,
                    cerbDevice.Connected,
                    cerbDevice.New,
                    cerbDevice.Serial,
                    cerbDevice.Pids.Select(x => ConvertCerberusEASPid(x))
                );
        }

        /// <summary>
        /// Inverse of ConvertCerberusEASEnumType; both switches must list the same members for a
        /// value to survive a round trip.
        /// </summary>
        public static EASEnumType ConvertEASEnumType(EASModels.EASEnumType easEnum)
        {
            switch (easEnum)
            {
                case EASModels.EASEnumType.EAS_CNG: return EASEnumType.EAS_CNG;
                case EASModels.EASEnumType.EAS_EGT: return EASEnumType.EAS_EGT;
                case EASModels.EASEnumType.EAS_G5VS: return EASEnumType.EAS_G5VS;
                case EASModels.EASEnumType.EAS_JAB: return EASEnumType.EAS_JAB;
                case EASModels.EASEnumType.EAS_O2: return EASEnumType.EAS_O2;
                case EASModels.EASEnumType.EAS_PS: return EASEnumType.EAS_PS;
                case EASModels.EASEnumType.EAS_RVR: return EASEnumType.EAS_RVR;
                case EASModels.EASEnumType.EAS_SOTF: return EASEnumType.EAS_SOTF;
                case EASModels.EASEnumType.EAS_TSP: return EASEnumType.EAS_TSP;
                case EASModels.EASEnumType.EAS_TT: return EASEnumType.EAS_TT;
                case EASModels.EASEnumType.EAS_UNKNOWN: return EASEnumType.EAS_UNKNOWN;
                default:
                    throw new Exception("Cannot convert unknown EASEnumType.");
            }
        }

        /// <summary>
        /// Inverse of ConvertCerberusEASMappingType; any unlisted value throws and aborts
        /// ConvertMapSet or ConvertEASPid.
        /// </summary>
        public static EASMappingType ConvertEASMappingType(EASModels.EASMappingType easMappingType)
        {
            switch (easMappingType)
            {
                case EASModels.EASMappingType.EASMappingVoltage: return EASMappingType.EASMappingVoltage;
                case EASModels.EASMappingType.EASMappingResitive: return EASMappingType.EASMappingResitive;
                default:
                    throw new Exception("Cannot convert unknown EASMappingType.");
            }
        }

        /// <summary>
        /// Inverse of ConvertCerberusEASPullupType, with the same three members and the same throw
        /// on anything else.
        /// </summary>
        public static EASPullupType ConvertEASPullupType(EASModels.EASPullupType easPullupType)
        {
            switch (easPullupType)
            {
                case EASModels.EASPullupType.EASPullupNone: return EASPullupType.EASPullupNone;
                case EASModels.EASPullupType.EASPullup10K: return EASPullupType.EASPullup10K;
                case EASModels.EASPullupType.EASPullup1K: return EASPullupType.EASPullup1K;
                default:
                    throw new Exception("Cannot convert unknown EASPullupType.");
            }
        }

        /// <summary>
        /// Inverse of ConvertCerberusEASTurboTimerType, with the same three members and the same
        /// throw on anything else.
        /// </summary>
        public static EASTurboTimerType ConvertEASTurboTimerType(EASModels.EASTurboTimerType easTurboTimerType)
        {
            switch (easTurboTimerType)
            {
                case EASModels.EASTurboTimerType.EASTurboTimerEGT: return EASTurboTimerType.EASTurboTimerEGT;
                case EASModels.EASTurboTimerType.EASTurboTimerNone: return EASTurboTimerType.EASTurboTimerNone;
                case EASModels.EASTurboTimerType.EASTurboTimerTime: return EASTurboTimerType.EASTurboTimerTime;
                default:
                    throw new Exception("Cannot convert unknown EASTurboTimerType.");
            }
        }

        /// <summary>
        /// Builds the Cerberus set through its settable members rather than a constructor;
        /// stringSet must be non-null.
        /// </summary>
        public static StringSet ConvertStringSet(EASModels.StringSet stringSet)
        {
            return new StringSet()
            {
                LongName = stringSet.LongName,
                ShortName = stringSet.ShortName,
                Description = stringSet.Description,
                Valid = stringSet.Valid,
            };
        }

        public static DeviceStrings ConvertDeviceStrings(EASModels.DeviceStrings deviceStrings)
        {
            return new DeviceStrings()
            {
                DefaultStrings = ConvertStringSet(deviceStrings.DefaultStrings),
                UserStrings = ConvertStringSet(deviceStrings.UserStrings),
            };
        }

        public static MapPoint ConvertMapPoint(EASModels.MapPoint mapPoint)
        {
            return new MapPoint()
            {
                Input = mapPoint.Input,
                Output = mapPoint.Output,
            };
        }

        /// <summary>
        /// Mirrors ConvertCerberusMapSet, but materializes the points with ToArray because the
        /// Cerberus side holds an array. MapSetId goes back into MapSet1, and a null SensorMapping
        /// makes Select throw.
        /// </summary>
        public static MapSet ConvertMapSet(EASModels.EASMapSet mapSet)
        {
            return new MapSet()
            {
                Alert = mapSet.Alert,
                AlertType = mapSet.AlertType,
                Description = mapSet.Description,
                MappingType = ConvertEASMappingType(mapSet.MappingType),
                MapSet1 = mapSet.MapSetId,
                Name = mapSet.Name,
                Pullup = ConvertEASPullupType(mapSet.Pullup),
                SensorMapping = mapSet.SensorMapping.Select(x => ConvertMapPoint(x)).ToArray(),
                Unit = mapSet.Unit,
            };
        }

        /// <summary>
        /// Named assignments make the field order irrelevant here, unlike the positional call in
        /// ConvertCerberusEASPid. Mapset is written to the lowercase mapset member. A null
        /// SensorMapping stays null, while each enum converter may throw.
        /// </summary>
        public static EASPid ConvertEASPid(EASModels.EASPid easPid)
        {
            var strings = new EASPid()
            {
                Strings = ConvertDeviceStrings(easPid.Strings),
                SensorMapping = easPid.SensorMapping?.Select(x => ConvertMapPoint(x)).ToArray(),
                Id = easPid.Id,
                Type = ConvertEASEnumType(easPid.Type),
                New = easPid.New,
                Configured = easPid.Configured,
                Pullup = ConvertEASPullupType(easPid.Pullup),
                MaxValueCount = easPid.MaxValueCount,
                LastUpdate = easPid.LastUpdate,
                mapset = easPid.Mapset,
                InputType = easPid.InputType,
                UnitType = easPid.UnitType,
                Format = easPid.Format,
                MinInput = easPid.MinInput,
                MaxInput = easPid.MaxInput,
                Alert = easPid.Alert,
                AlertType = easPid.AlertType,
                TurboTimerType = ConvertEASTurboTimerType(easPid.TurboTimerType),
                TurboTimerValue = easPid.TurboTimerValue,
                MappingType = ConvertEASMappingType(easPid.MappingType),
            };

            return strings;
        }

        /// <summary>
        /// Converts every pid eagerly into an array, so later changes to the model no longer reach
        /// the returned Device.
        /// </summary>
        public static Device ConvertEASDevice(EASModels.EASDevice easDevice)
        {
            return new Device()
            {
                Configured = easDevice.Configured,
                Connected = easDevice.Connected,
                New = easDevice.New,
                Serial = easDevice.Serial,
                Pids = easDevice.Pids.Select(x => ConvertEASPid(x)).ToArray()
            };
        }
    }
}
