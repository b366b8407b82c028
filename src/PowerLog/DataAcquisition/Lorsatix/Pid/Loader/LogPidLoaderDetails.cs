/*
 * Wraps a data log file, and passing it to BasicPidLoader selects loading pids from that log.
 */
using DataLogging.Lorsatix;

namespace DataAcquisition.Lorsatix.Pid.Loader
{
    public class LogPidLoaderDetails
    {
        public LorsatixDataLogFile LogFile { get; private set; }

        public LogPidLoaderDetails(LorsatixDataLogFile logFile)
        {
            LogFile = logFile;
        }
    }
}
