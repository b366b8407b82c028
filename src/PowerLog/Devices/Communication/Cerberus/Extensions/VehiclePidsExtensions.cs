/*
 * Flattens a VehiclePids model into plain lists of PIDs. GetAllECUPids gathers the PIDs of every
 * ECU, GetAllSensorPids gathers those of every sensor group, and GetAllPids joins both lists with
 * the ECU PIDs first. A null collection, or an ECU or sensor whose Pids is null or empty, adds
 * nothing, so each method returns an empty list rather than null. The vehiclePids argument itself
 * is used without a null check.
 */
using Devices.Communication.Cerberus.Models;
using Devices.Communication.Cerberus.Models.Pids;
using System.Collections.Generic;
using System.Linq;

namespace Devices.Communication.Cerberus.Extensions
{
    public static class VehiclePidsExtensions
    {
        public static List<PidInfo> GetAllPids(this Models.VehiclePids vehiclePids)
        {
            var pidList = new List<PidInfo>();
            pidList.AddRange(vehiclePids.GetAllECUPids());
            pidList.AddRange(vehiclePids.GetAllSensorPids());
            return pidList;
        }


        public static List<PidInfo> GetAllECUPids(this Models.VehiclePids vehiclePids)
        {
            var pidList = new List<PidInfo>();
            if (vehiclePids.ECUs != null && vehiclePids.ECUs.Any())
            {
                foreach (var ecu in vehiclePids.ECUs)
                {
                    if (ecu.Pids != null && ecu.Pids.Any())
                    {
                        pidList.AddRange(ecu.Pids);
                    }
                }
            }
            return pidList;
        }
        public static List<PidInfo> GetAllSensorPids(this Models.VehiclePids vehiclePids)
        {
            var pidList = new List<PidInfo>();
            // There is no Any() check here, unlike the ECU pass; an empty Sensors list just skips
            // the loop, with the same result.
            if (vehiclePids.Sensors != null)
            {
                foreach (var sensor in vehiclePids.Sensors)
                {
                    if (sensor.Pids != null && sensor.Pids.Any())
                    {
                        pidList.AddRange(sensor.Pids);
                    }
                }
            }
            return pidList;
        }
    }
}
