/*
 * Settable data for one EAS map set: its sensor mapping points, identity and descriptive text,
 * pull-up type, alert threshold and type, and mapping type.
 */
using System.Collections.Generic;

namespace Devices.Communication.Cerberus.Models.EAS
{
    public class EASMapSet
    {
        public IEnumerable<MapPoint> SensorMapping { get; set; }
        public string MapSetId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public EASPullupType Pullup { get; set; }
        public float Alert { get; set; }
        public uint AlertType { get; set; }
        public EASMappingType MappingType { get; set; }
    }
}
