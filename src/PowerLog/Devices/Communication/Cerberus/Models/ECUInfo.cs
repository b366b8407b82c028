/*
 * An ECU's identity from ECUType, plus its tuned calibration ID, its secondary calibration IDs
 * with descriptions, and the last tune written and its type.
 */
using System.Collections.Generic;
using Devices.Common.Interfaces;

namespace Devices.Communication.Cerberus.Models
{
    public class ECUInfo : ECUType, IControlUnitInfo
    {
        public string TunedCalId { get; set; }

        public IEnumerable<SecondaryCalId> SecondaryCalIds { get; set; }

        public string LastTuneWritten { get; set; }

        public string LastTuneType { get; set; }
    }

    public class SecondaryCalId
    {
        public string CalId { get; set; }

        public string Description { get; set; }
    }
}
