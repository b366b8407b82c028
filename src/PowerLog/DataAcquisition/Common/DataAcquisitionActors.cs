/*
 * Holds the string keys used to locate data acquisition stages: provider names, log-file
 * extensions with the leading dot that Path.GetExtension returns, and the Replayer stage that
 * LogFileOpener appends when building a channel.
 */
using Common;
using Common.Interfaces;
using DataAcquisition;
using DataAcquisition.Common.Message;
using DataAcquisition.Interfaces;
using DataAcquisition.Models;
using DataAcquisition.Common.Interfaces;

namespace DataAcquisition.Common
{
    public static class DataAcquisitionActorNames
    {
        public static readonly string LorsatixProvider = "LorsatixDaqProvider";
        public static readonly string MockLorsatixProvider = "MockDaqProvider";
        public static readonly string CerberusProvider = "CerberusDaqProvider";
        public static readonly string PritatiaProvider = "PritatiaDaqProvider";
        public static readonly string LogProvider = ".csv";
        public static readonly string PritatiaLogProvider = ".hdl";
        public static readonly string LorsatixLogProvider = ".log";
        public static readonly string Replayer = "Replayer";
    }
}
