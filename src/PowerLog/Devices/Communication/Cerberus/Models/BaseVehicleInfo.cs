/*
 * Holds the four identifying strings of a vehicle (VIN, make, model and year) behind IVehicleInfo.
 */
using Devices.Common.Interfaces;

namespace Devices.Communication.Cerberus.Models
{
    public class BaseVehicleInfo : IVehicleInfo
    {
        public string Vin { get; set; }

        public string Make { get; set; }

        public string Model { get; set; }

        public string Year { get; set; }
    }
}
