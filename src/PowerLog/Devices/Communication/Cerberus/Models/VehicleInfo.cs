/*
 * Vehicle identity plus the control units found on it, exposed as IControlUnitInfo.
 */
using System.Collections.Generic;
using Devices.Common.Interfaces;

namespace Devices.Communication.Cerberus.Models
{
    public class VehicleInfo : BaseVehicleInfo
    {
        public new IEnumerable<IControlUnitInfo> ECU { get; set; }
    }
}
