 /// <summary>
/// A cached business object wrapping data acquisition sample and bookkeeping
/// associated with each sample in the data acquisition cache
/// </summary>
using DataAcquisition.Interfaces;
using System;

namespace DataAcquisition
{
    using DataAcquisition;

    /// <summary>
    /// Refreshed starts null, and callers test it with "== true", so a new entry counts as not
    /// refreshed until a frame supplies its PID.
    /// </summary>
    public class CachedSample
    {
        /// <summary>
        /// Source sample to cache
        /// </summary>
        public IDaqSample Source { get; set; }

        /// <summary>
        /// Samples whose values have been refreshed indicate which samples
        /// have changed since they were last cached.
        /// </summary>
        public bool? Refreshed { get; set; }

        /// <summary>
        /// Samples marked as passthrough should be included in the filtered daq frames when sent back
        /// daq observable subscribers
        /// </summary>
        public bool PassThrough { get; set; }

        /// <summary>
        /// Pid of the cached sample
        /// </summary>
        public IPid Pid
        {
            // Pid and Timestamp read through Source, so Source must be non-null before either
            // property is read.
            get { return Source.Pid; }
        }

        public DateTime Timestamp
        {
            get { return Source.Timestamp; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="source">Data acquisition sample</param>
        public CachedSample(IDaqSample source, bool passThrough = false)
        {
            this.Source = source;
            this.PassThrough = passThrough;
        }

    }
}
