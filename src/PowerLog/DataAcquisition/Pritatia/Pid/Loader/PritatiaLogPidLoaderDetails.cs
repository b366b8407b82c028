/*
 * Carries a data log file to the pid loader as its load details.
 */
namespace DataAcquisition.Pritatia.Pid.Loader
{
	using DataAcquisition.Pritatia.Log;

	public class PritatiaLogPidLoaderDetails
	{
		public PritatiaDataLogFile DataLogFile { get; private set; }

		public PritatiaLogPidLoaderDetails(PritatiaDataLogFile logFile)
		{
			DataLogFile = logFile;
		}
	}
}
