/*
 * Options for BasicPidLoader's repository path: set names, which must not be null, and optional
 * vehicle metadata.
 */
using System.Collections.Generic;
using DataAcquisition.Lorsatix.Pid.Metadata;

namespace DataAcquisition.Lorsatix.Pid.Loader
{
    public class PidLoaderDetails
    {
        public IList<string> SetNames { get; set; }

        public LorsatixMetadata Metadata { get; set; }
    }
}
