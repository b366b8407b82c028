/*
 * Identifier and name pair exposed through the calibration interface.
 */
using Devices.Common.Interfaces;

namespace Devices.Communication.Lorsatix.Toolkit.LorsatixRpcResponse
{
    public class Calibration : ICalibration
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
