/*
 * Supplies the pids of an open log. Given a LogParser, it returns the pids the parser enumerates
 * after adding user-info metadata to each; for anything else, it logs and returns null.
 */
using Common;
using Common.Interfaces;
using DataAcquisition;
using DataAcquisition.Interfaces;
using DataAcquisition.LogReaderProvider;
using DataAcquisition.PidLoader;
using Devices.Common.Interfaces;
using System.Collections.Generic;

namespace DataAcquisition.PidLoader
{
    [IOCBinder(typeof(IPidLoader))]
    class LogReaderPidLoader : IPidLoader
    {
        public string DaqActorOwner => "LogReader";
        [IOCProperty()]
        ILog Log { get; set; }
        public bool IsStale { get; private set; }

        public IEnumerable<IPid> LoadOrSupplementPids<T>(T loadDetails, IEnumerable<IPid> pids)
        {
            // LogReaderProvider passes its parser here, and that parser is null before a file is
            // opened, so an unopened log also takes this path.
            if (!(loadDetails is LogParser))
            {
                Log.Debug("LogReaderPidLoader requires a LogParser");
                return null;
            }

            var enumeratedPids = (loadDetails as LogParser).EnumeratePids();

            enumeratedPids.ForEach(n => AttachMetadata(n));
            return enumeratedPids;

        }
        /// <summary>
        /// Uses the pid's name as both the long name and the description.
        /// </summary>
        protected void AttachMetadata(IPid pid)
        {
            pid.Metadata.Add(new UserInfoMetadata(pid.Name, pid.Name));
        }
       
    }
}
