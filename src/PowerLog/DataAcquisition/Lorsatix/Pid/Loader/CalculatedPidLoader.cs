/*
 * Exported as another shared IPidLoader with the owner "Calculated". It returns a new empty array
 * whatever it is given, so it adds no pids and does not pass the caller's pids back.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DataAcquisition.Interfaces;

namespace DataAcquisition.Lorsatix.Pid.Loader
{
    [Export(typeof(IPidLoader))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    class CalculatedPidLoader : IPidLoader
    {
        public string DaqActorOwner => "Calculated";

        public bool IsStale { get; protected set; }

        public IEnumerable<IPid> LoadOrSupplementPids<T>(T loadDetails, IEnumerable<IPid> pids)
        {
            return new IPid[0];
        }
    }
}
