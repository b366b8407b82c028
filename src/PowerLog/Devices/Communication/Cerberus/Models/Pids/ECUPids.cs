/*
 * An ECU's identity together with the PIDs it offers.
 */
using System.Collections.Generic;

namespace Devices.Communication.Cerberus.Models.Pids
{
    public class ECUPids : ECUType
    {
        public IEnumerable<PidInfo> Pids { get; set; }
    }
}
