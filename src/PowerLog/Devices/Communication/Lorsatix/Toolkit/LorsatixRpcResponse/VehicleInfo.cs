/*
 * Vehicle summary holding key-on state, ECU count, transport bus, VIN and the controller list,
 * exposed through the vehicle interface.
 */
using System.Collections.Generic;
using Devices.Common.Interfaces;

namespace Devices.Communication.Lorsatix.Toolkit.LorsatixRpcResponse
{
    public class VehicleInfo : IVehicleInfo
    {
        public bool KeyOn { get; set; }
        public int EcuCount { get; set; }
        public string TransportBus { get; set; }
        public string Vin { get; set; }
        public IEnumerable<IController> Controllers { get; set; }
        
    }
}
