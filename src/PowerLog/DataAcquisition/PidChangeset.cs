/*
 * Carries the PIDs to start and stop sampling. Each factory copies its input into one list and
 * leaves the other null; DaqChannelChain.ApplyChanges replaces the null with an empty list.
 */
namespace DataAcquisition
{
    using Interfaces;
    using System.Collections.Generic;
    using System.Linq;

    public class PidChangeset
    {
        public List<IPid> PidsToStart;
        public List<IPid> PidsToStop;

        private static PidChangeset _stopAll;

        public static PidChangeset Start(params IPid[] pids)
            => new PidChangeset()
            {
                PidsToStart = pids.ToList(),
                PidsToStop = null
            };

        public static PidChangeset Start(IEnumerable<IPid> pids)
            => new PidChangeset()
            {
                PidsToStart = pids.ToList(),
                PidsToStop = null
            };

        public static PidChangeset Stop(params IPid[] pids)
            => new PidChangeset()
            {
                PidsToStart = null,
                PidsToStop = pids.ToList()
            };
        

        public static PidChangeset Stop(IEnumerable<IPid> pids)
            => new PidChangeset()
            {
                PidsToStart = null,
                PidsToStop = pids.ToList()
            };

        /// <summary>
        /// The same instance is returned on every read, and both its lists start null, so changes
        /// made to it persist across later uses.
        /// </summary>
        public static PidChangeset StopAll { get => _stopAll ?? (_stopAll = new PidChangeset()); }
    }
}
