/*
 * Header data serialized as JSON at the front of each JsonTuneFile and added to packages by
 * VehicleFile.
 */
using System.Collections.Generic;

namespace PowerCal.Tunes
{
    public class TuneHeader
    {
        public string ModuleType { get; set; }
        public virtual string Name { get; set; }
        public virtual string Description { get; set; }

        public virtual List<string> Notes { get; set; }
    }
}
