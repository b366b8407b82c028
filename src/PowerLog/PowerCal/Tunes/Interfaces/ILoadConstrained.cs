using Calibrations;
using System.Linq;
using System.Xml.Serialization;

namespace PowerCal.Tunes.Interfaces
{
    /// <summary>
    /// Describes this instance of the file type that must be loaded with a particular
    /// save type via dependency injection.
    /// </summary>
    public interface ILoadConstrained
    {
        /// <summary>
        /// Indicates that this instance of the IJsonTuneFile must be loaded with a particular
        /// tune data saving mechanism. Only one tune item instance will support this type, 
        /// aside from the fixed calibration item, and thus the one that should be constructing
        /// UX components for plugin like Cmr TuneTune.
        /// </summary>
        bool ForceLoadAsSaveType { get; }

    }
}
