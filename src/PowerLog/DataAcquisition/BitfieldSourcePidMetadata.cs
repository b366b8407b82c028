namespace DataAcquisition
{
    /// <summary>
    /// Metadata associated with a PID
    /// </summary>
    public class BitfieldSourcePidMetadata : PidMetadata
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BitfieldSourcePidMetadata() { }
    }
}
