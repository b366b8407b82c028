namespace DataAcquisition
{
    using DataAcquisition.DaqTransformers.Convertible;
    using System.Collections.Generic;

    public class CachedConvertedPidsMetadata : PidMetadata
    {
        /// <summary>
        /// The converter PIDs to be refreshed when the source PID is refreshed.
        /// </summary>
        public IEnumerable<ConvertedPid> Conversions { get; }

        /// <summary>
        /// The sequence is kept by reference, not copied. A lazy sequence is evaluated again each
        /// time Conversions is enumerated.
        /// </summary>
        public CachedConvertedPidsMetadata(IEnumerable<ConvertedPid> conversions)
        {
            this.Conversions = conversions;
        }
    }
}
