/*
 * Vehicle identity together with the PIDs offered by each ECU and by each sensor group.
 */
using System.Collections.Generic;
using Devices.Communication.Cerberus.Models.Pids;

namespace Devices.Communication.Cerberus.Models
{
    public class VehiclePids : BaseVehicleInfo
    {
        public new IEnumerable<ECUPids> ECUs { get; set; }

        public new IEnumerable<SensorPids> Sensors { get; set; }
    }
}
