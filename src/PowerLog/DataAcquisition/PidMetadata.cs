using DataAcquisition;

namespace DataAcquisition
{
    /// <summary>
    /// An abstract for adding non-type-specific metadata to a PID.
    /// </summary>
    public abstract class PidMetadata
    {
    }
}
