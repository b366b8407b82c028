namespace DataAcquisition
{
    /// <summary>
    /// Metadata specific to bit-fielded parameters
    /// </summary>
    using DataAcquisition.Interfaces;
    using System;

    /// <summary>
    /// Holds only raw settings for extracting a value from a source PID. Nothing here applies the
    /// mask, shift or scaling, or checks their ranges.
    /// </summary>
    public class BitfieldPidMetadata : PidMetadata
    {
        /// <summary>
        /// Bit-mask to apply to source to get resulting value
        /// </summary>
        public int Mask { get; set; }

        /// <summary>
        /// Number of bits to shift resulting masked value
        /// </summary>
        public int Shift { get; set; }

        /// <summary>
        /// The Offset to apply after applying multiplier and shifting the resultant value.
        /// </summary>
        public double Offset { get; set; }

        /// <summary>
        /// The Multiplier to convert the resulting value before the offset is applied.
        /// </summary>
        public double Multiplier { get; set; }

        /// <summary>
        /// The conversion factor to apply after base conversion and offset are applied.
        /// </summary>
        public double Divisor { get; set; }

        /// <summary>
        /// PID which when refreshed indicates that a bitfield value should be recalculated
        /// </summary>
        public IPid PidDependency { get; set; }

        /// <summary>
        /// Callback to resolve and refresh the sample
        /// </summary>
        public Func<IDaqSample, DateTime, IDaqSample> Resolve { get; set; }

        /// <summary>
        /// The pid argument is not kept. Every property starts at its default (zero or null) until
        /// the caller sets it, including Divisor and Resolve.
        /// </summary>
        public BitfieldPidMetadata(IPid myPid)
        { }
    }
}
