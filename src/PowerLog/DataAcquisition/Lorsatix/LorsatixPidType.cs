namespace DataAcquisition.Lorsatix
{
    /// <summary>
    /// Encapsulates the type of a PID.
    /// </summary>
    public enum LorsatixPidType
    {
        /// <summary>
        /// Represents an unknown PID type.
        /// </summary>
        NONE = 0,

        /// <summary>
        /// Indicates the PID value is converted using an offset and multiplier.
        /// </summary>
        PACKED = 1,

        /// <summary>
        /// Indicates the PID value is converted using an multiplier and addend.
        /// </summary>
        SCALAR = 2,

        /// <summary>
        /// Indicates the type of PID value has discrete primitive type values.
        /// </summary>
        ENUMERATED = 3
    }
}
