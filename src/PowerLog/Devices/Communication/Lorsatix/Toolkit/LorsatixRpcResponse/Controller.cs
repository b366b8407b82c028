/*
 * One controller described by name and bus ID, together with its calibrations, through the
 * controller interface.
 */
using System.Collections.Generic;
using Devices.Common.Interfaces;

namespace Devices.Communication.Lorsatix.Toolkit.LorsatixRpcResponse
{
    public class Controller : IController
    {
        public string Name { get; set; }
        public string BusId { get; set; }
        public IEnumerable<ICalibration> Calibrations { get; set; }
    }
}
