/*
 * A group name and the sensor PIDs that belong to it.
 */
using System.Collections.Generic;

namespace Devices.Communication.Cerberus.Models.Pids
{
    public class SensorPids
    {
        public string Group { get; set; }

        public IEnumerable<PidInfo> Pids { get; set; }
    }
}
