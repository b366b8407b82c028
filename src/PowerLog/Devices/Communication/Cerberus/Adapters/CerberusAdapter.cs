/*
 * Translates vehicle descriptions between the Cerberus-side types, referenced by bare name, and
 * the application's Models types. ConvertCerberusVehicleInfo and ConvertToVehiclePids read
 * Cerberus data into models, and ConvertToCerberusVehiclePids builds Cerberus pid lists back from
 * models. Every method is static, keeps no state and copies field by field, so each call builds a
 * fresh object graph. Single pids are converted by PidInfo.CreatePidInfo in one direction and by
 * CerberusPidFactory.New in the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devices.Communication.Cerberus.Models.Pids;
using Devices.Communication.Cerberus.Models;
using Devices.Communication.Cerberus.Factory;

namespace Devices.Communication.Cerberus.Adapters
{
    public class CerberusAdapter
    {
        /// <summary>
        /// Builds new model objects for every ECU and for each of its SecondaryCalid entries. ECU
        /// and each SecondaryCalid must be non-null, because both are looped over without a check.
        /// For example, two ECUs, one holding three SecondaryCalid entries and one holding none,
        /// give two ECUInfo items whose SecondaryCalIds lists hold three and zero entries.
        /// </summary>
        public static Models.VehicleInfo ConvertCerberusVehicleInfo(VehicleInfo cerbVehicleInfo)
        {
            List<Models.ECUInfo> ecus = new List<Models.ECUInfo>();
            foreach (ECUInfo e in cerbVehicleInfo.ECU)
            {
                List<Models.SecondaryCalId> secondaryCalID = new List<Models.SecondaryCalId>();
                foreach (SecCalid s in e.SecondaryCalid)
                {
                    Models.SecondaryCalId sec = new Models.SecondaryCalId() { CalId = s.Calid, Description = s.Description };
                    secondaryCalID.Add(sec);
                }
                Models.ECUInfo ecu = new Models.ECUInfo() { Acronym = e.Acronym, ID = e.ID, LastTuneType = e.LastTuneType, LastTuneWritten = e.LastTuneWritten, Protocol = e.Protocol, SecondaryCalIds = secondaryCalID, TunedCalId = e.TunedCalid };
                ecus.Add(ecu);
            }

            return new Models.VehicleInfo() { ECU = ecus, Make = cerbVehicleInfo.Make, Model = cerbVehicleInfo.Model, Vin = cerbVehicleInfo.VIN, Year = cerbVehicleInfo.Year };
        }

        /// <summary>
        /// Copies the header fields in every case. ECUs and Sensors are filled only when the source
        /// arrays are non-null; otherwise the model's property keeps whatever default the model
        /// gives it.
        /// </summary>
        public static Models.VehiclePids ConvertToVehiclePids(VehiclePids cerbVehiclePids)
        {
            var vehiclePids = new Models.VehiclePids()
            {
                Year = cerbVehiclePids.Year,
                Make = cerbVehiclePids.Make,
                Model = cerbVehiclePids.Model,
                Vin = cerbVehiclePids.VIN
            };

            if (cerbVehiclePids.ECU != null)
            {
                var ecus = new List<Models.Pids.ECUPids>();

                foreach (var ecu in cerbVehiclePids.ECU)
                {
                    // Pids stays a deferred LINQ query, so CreatePidInfo runs again on every
                    // enumeration. Pids is null when either PidSupport or its Pid array is null.
                    var newEcu = new Models.Pids.ECUPids()
                    {
                        Acronym = ecu.Acronym,
                        ID = ecu.ID,
                        Protocol = ecu.Protocol,
                        Pids = ecu.PidSupport?.Pid?.Select(x => Models.Pids.PidInfo.CreatePidInfo(x))
                    };

                    ecus.Add(newEcu);
                }

                vehiclePids.ECUs = ecus;
            }

            if (cerbVehiclePids.Sensor != null)
            {
                var sensors = new List<Models.Pids.SensorPids>();

                foreach (var sensor in cerbVehiclePids.Sensor)
                {
                    // Group is stored as the enum member's name, so the value NONE becomes the
                    // string "NONE", which ConvertToCerberusVehiclePids parses back. Pids is null
                    // when sensor.Pid is null.
                    var newSensor = new Models.Pids.SensorPids()
                    {
                        Group = sensor.Group.ToString(),
                        Pids = sensor.Pid?.Select(x => Models.Pids.PidInfo.CreatePidInfo(x))
                    };

                    sensors.Add(newSensor);
                }

                vehiclePids.Sensors = sensors;
            }

            return vehiclePids;
        }

        /// <summary>
        /// Reverses ConvertToVehiclePids, but materializes each query with ToArray because the
        /// Cerberus side holds arrays. A null ECUs or Sensors list leaves the matching array unset.
        /// </summary>
        public static VehiclePids ConvertToCerberusVehiclePids(Models.VehiclePids pCalVehiclePids)
        {
            VehiclePids vehiclePids = new VehiclePids();

            if (pCalVehiclePids.ECUs != null)
            {
                List<ECU> ecus = new List<ECU>();
                foreach (var ecu in pCalVehiclePids.ECUs)
                {
                    // A PidSupport wrapper is always created, even when the model has no pids; in
                    // that case its Pid array is null.
                    ECU newEcu = new ECU()
                    {
                        ID = ecu.ID,
                        Acronym = ecu.Acronym,
                        Protocol = ecu.Protocol,
                        PidSupport = new PidSupport()
                        {
                            Pid = ecu.Pids?.Select(x => CerberusPidFactory.New(x)).ToArray()
                        }
                    };

                    ecus.Add(newEcu);
                }

                vehiclePids.ECU = ecus.ToArray();
            }

            if (pCalVehiclePids.Sensors != null)
            {
                List<Sensor> sensors = new List<Sensor>();
                foreach (var sensor in pCalVehiclePids.Sensors)
                {
                    // A group name that does not parse falls back to NONE rather than throwing, so
                    // "bogus" yields SensorGroupEnumType.NONE. Enum.TryParse here is
                    // case-sensitive and also accepts numeric text.
                    Sensor newSensor = new Sensor()
                    {
                        Group = Enum.TryParse(sensor.Group, out SensorGroupEnumType temp) ? temp : SensorGroupEnumType.NONE,
                        Pid = sensor.Pids?.Select(x => CerberusPidFactory.New(x)).ToArray()
                    };

                    sensors.Add(newSensor);
                }

                vehiclePids.Sensor = sensors.ToArray();
            }

            return vehiclePids;
        }
    }
}
