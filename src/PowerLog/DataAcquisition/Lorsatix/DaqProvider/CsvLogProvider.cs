/*
 * Plays back a CSV log file as DAQ samples. MEF exports one shared instance built without
 * arguments, and CreateWithArguments builds a separate instance per opened file. The constructor
 * detects the timestamp format and scans every data row for per-column min/max values. It reads
 * the name and unit header lines to build synthetic LorsatixPids and attaches the scanned ranges
 * to them. EnumeratePids appends those PIDs to the caller's list. Start, only in DumpWholeFile
 * mode, turns each remaining line into samples, can filter redundant ones and raises
 * DataAvailable. It then resends the last values as an end point, frees the reader and calls
 * OnComplete.
 */
using System;
using System.IO;
using System.ComponentModel.Composition;

using DataAcquisition.Interfaces;
using DataAcquisition.Common.Message;
using System.Linq;
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Lorsatix.Exceptions;
using VehicleData.Models;
using UnitConversion.Unit;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using DataAcquisition.DaqTransformers;
using DataLogging.Common.Helpers;

namespace DataAcquisition.Lorsatix.DaqProvider
{
    class FileLineEnumerator
    {
        /// <summary>
        /// The body runs lazily, so the rewind to the start of a seekable stream happens on the
        /// first MoveNext, not when Go is called; each new enumerator therefore starts again from
        /// the first line.
        /// </summary>
        public static IEnumerator<string> Go(StreamReader reader)
        {
            if (reader.BaseStream.CanSeek)
                reader.BaseStream.Seek(0, SeekOrigin.Begin);

            string line;
            while ((line = reader.ReadLine()) != null)
                yield return line;
        }
    }
    

    [Export(typeof(IDaqInjectableComponent)), PartCreationPolicy(CreationPolicy.Shared)]
    class CsvLogProvider : IDaqProvider, IDaqParameterizedActor
    {
        /// <summary>
        /// Selects how ParseTimeStamp reads the first column; DetermineTimestampFormat picks the
        /// value once per file.
        /// </summary>
        internal enum TypeOfTimeStamps
        {
            UnknownTimeFormat = 0,
            DateTimeFormat,
            SecondsFormat,
            MillisecondsFormat,
        };

        private OpenDaqLogFileMessage OpenMessage;
        private Stream LogFileStream;
        private StreamReader LogFileReader;
        private IEnumerator<string> LogFileLines;
        private TypeOfTimeStamps _typeOfTimestamps = TypeOfTimeStamps.DateTimeFormat;
        private Dictionary<int, int> indexchange = new Dictionary<int, int>();
        /// <summary>
        /// These lists run parallel by column: entry i describes CSV column i+1, after the
        /// timestamp column.
        /// </summary>
        private List<String> PidNames         = new List<string>();
        private List<IPid> Pids               = new List<IPid>();
        private List<string> Units            = new List<string>();

        #region Properties
        public string Name
        {
            get
            {
                return DataAcquisition.Common.DataAcquisitionActorNames.LogProvider;
            }
        }

        public event ChannelDaqDelegate DataAvailable;
        #endregion

        #region Constructors
        /// <summary>
        /// Used by MEF; it has no stream, so EnumeratePids passes PIDs through unchanged and Start
        /// returns at once.
        /// </summary>
        internal CsvLogProvider() { }

        internal CsvLogProvider(OpenDaqLogFileMessage openMessage, Stream logFileStream, StreamReader logFileReader)
        {
            OpenMessage = openMessage;
            LogFileStream = logFileStream;
            LogFileReader = logFileReader;

            // Figure out type of timestamp used
            DetermineTimestampFormat(openMessage.FilePath);

            // Determine if this log has well known for Focus group PID min max values
            // This is a hack until we improve the log?
            var FOCUSGROUP_PIDS_MAXMIN_FROM_FILE = FOCUSGROUP_GetMinAndMax(LogFileReader);

            // Find the available pids and their units
            LogFileLines = FileLineEnumerator.Go(LogFileReader);
            // The first line holds PID names and the second units; a file with fewer than two
            // lines makes the calls below throw, which CreateWithArguments wraps.
            string pidheaderline = LogFileLines.MoveNext() ? LogFileLines.Current : null; // 1st line is pids
            string unitsheaderline = LogFileLines.MoveNext() ? LogFileLines.Current : null; // 2nd line is units
            // A trailing comma would otherwise add an empty PID name.
            if (pidheaderline.EndsWith(","))
                pidheaderline = pidheaderline.Substring(0, pidheaderline.Length - 1);
            // The unit line loses its trailing comma only if it has more fields than the names:
            // names "t,a,b" (3 fields) and units "s,V,A," (4 fields) give units "s,V,A".
            if (unitsheaderline.EndsWith(",") && unitsheaderline.Split(',').Length > pidheaderline.Split(',').Length)
                unitsheaderline = unitsheaderline.Substring(0, unitsheaderline.Length - 1);
            PidNames    = pidheaderline.Split(',').Skip(1).ToList();    // skip the timestamp name
            Units       = unitsheaderline.Split(',').Skip(1).ToList();    // skip the timestamp unit

            // ParameterId is assigned in column order starting at 0; Zip stops at the shorter of
            // names and units.
            int id = 0;
            // Convert Pid name / Unit pairs into bogus LorsatixPids
            Pids = PidNames.Zip(Units, (a, b) => new { pidname = a, unit = b })
                .Select(pair => {
                    var pardef = new ParameterInfo() { Name = pair.pidname, Provider = Name, DefaultUnits = pair.unit };
                    pardef.ParameterId = id++;
                    pardef.ModuleName = "Unknown";
                    // Slashes in the unit become dashes, so "km/h" becomes "km-h".
                    pardef.ModuleSection = pair.unit.Replace('/', '-');
                    // Each column gets a scalar PID whose unit metadata uses the header unit as
                    // both unit names.
                    LorsatixPid pid = new LorsatixScalarPid(pardef, null, false)
                    {
                        Metadata = { new UnitTypeMetadata(new DatabaseUnit(pair.unit, pair.unit, "{0}"), "{0}") }
                    };

                    return pid;
                })
                .ToList<IPid>();

            // We were able to determine these extended properties for Focusgroup
            // hybrid powertrain vehicles
            // We will just add this to the pid metadata
            FOCUSGROUP_AssignFileBasedMinMax(Pids, FOCUSGROUP_PIDS_MAXMIN_FROM_FILE);
        }

        /// <exception cref="System.IO.FileNotFoundException">Throws if the file passe does not exist.</exception>
        private void DetermineTimestampFormat(string filename)
        {
            // A given path that does not exist throws; a null path means a stream-only log, which
            // is read through LogFileReader instead.
            if (filename != null && !File.Exists(filename))
                throw new System.IO.FileNotFoundException(filename);

            // Milliseconds is the fallback when no data row has a timestamp containing ':' or '.'.
            _typeOfTimestamps = TypeOfTimeStamps.MillisecondsFormat;
            var lines = filename != null ? File.ReadAllLines(filename) : ReadAllLines(LogFileReader);

            // Starts after the two header lines, and the first timestamp with a marker decides:
            // "0:01:02:345" has ':' and gives DateTimeFormat, "1.25" gives SecondsFormat, while
            // "1250" keeps scanning.
            for (int i = 2; i < lines.Length; ++i)
            {
                string TimeStampCell = lines[i];
                if (!String.IsNullOrEmpty(TimeStampCell))
                {
                    // Parse out the first timestamp field
                    var timestampString = TimeStampCell.Substring(0, TimeStampCell.IndexOf(',')); // first column is time
                    if (!String.IsNullOrWhiteSpace(timestampString))
                    {
                        if (timestampString.Contains(':'))

                        {
                            _typeOfTimestamps = TypeOfTimeStamps.DateTimeFormat;
                            return;
                        }
                        else if (timestampString.Contains('.'))
                        {
                            _typeOfTimestamps = TypeOfTimeStamps.SecondsFormat;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Goes through FileLineEnumerator, so the stream is rewound before reading.
        /// </summary>
        private static string[] ReadAllLines(StreamReader reader)
        {
            var result = new List<string>();
            IEnumerator<string> iter = FileLineEnumerator.Go(reader);
            while (iter.MoveNext())
                result.Add(iter.Current);
            return result.ToArray();
        }
        #endregion

        #region Daq Provider implementation

        // This provider is special, it always provides all of its available pids
        public void ApplyChanges(IDaqChannel channel, PidChangeset changeset)
        {
        }

        public void Dispose()
        {
            FreeLogFileStream();
        }

        private void FreeLogFileStream()
        {
            // Whether the underlying stream also closes depends on the leaveOpen flag passed when
            // the reader was made.
            if (LogFileReader != null)
                LogFileReader.Dispose();
            LogFileReader = null;
            // Nulling the stream makes EnumeratePids stop offering this file's PIDs.
            LogFileStream = null;
        }

        public void EnumeratePids(IEnumerable<IPid> pids, EnumerationDelegate onEnumeration)
        {
            // Without an open file or any PID column, only the caller's PIDs are passed on.
            if (LogFileStream == null || (PidNames?.Count ?? 0) == 0) { 

                // We are only listed as an available PID provider if we have data to send
                onEnumeration(pids, null);
            }
            else
            {
                // Set name and unit were not available for CSV files
                onEnumeration(pids.Concat(Pids), null);
            }
        }

        public void Start()
        {
            // Null on the MEF-created instance, which has no file.
            if (null == LogFileLines)
                return;

            // Other playback styles produce nothing from this method.
            if (OpenMessage.PlaybackStyle == OpenLogArguments.Playback.DumpWholeFile)
            {
                // Filled only by FilterRedundant, so it holds values only when
                // DiscardRedundantSamples is set.
                var lastValues = new Dictionary<IPid, CachedSample>();                            // eliminate duplicate pids
                CachedSample[] lastNow = null;
                CachedSample[] now;

                // Playback all the measurements in the log file
                while ((now = LoadOneMoment(LogFileLines, Pids, lastValues)) != null)
                {
                    // Keeps the last non-empty moment, so lastNow[0] below always exists.
                    if (now != null && now.Length > 0)
                        if (OpenMessage.DiscardRedundantSamples)
                            lastNow = now;

                    var samplesToSend = now;                                                     // calculated array to send
                    if (OpenMessage.DiscardRedundantSamples)                                     // Aggregate duplicates
                        samplesToSend = FilterRedundant(now, lastValues);

                    NotifyDataAvailable(samplesToSend);
                }
                // Each PID's last kept value is resent stamped with the final moment's first
                // timestamp, marking where the log ends.
                if (lastNow != null) { 
                    // To make an end point to the end of the log file we need
                    // to send the last known values again ASAP
                    // The tools treat their cache as "previous" so a few sample updates of the same
                    // values unlocks the end point problem

                    var endplaces = lastValues.Values.Select(lv => new CachedSample(new DaqSample<double>(lv.Pid, lastNow[0].Timestamp, ((DaqSample<double>)lv.Source).Value), false)).ToArray();
                    NotifyDataAvailable(endplaces);
                }
                // This stream is done reset everything.
                FreeLogFileStream();
                // Called after the reader is released, so the caller is notified only after the
                // file has been freed.
                OpenMessage.OnComplete();
            }
        }
        protected void NotifyDataAvailable(CachedSample[] samples)
        {
            // The handler is copied first so it cannot change between the null check and the call.
            var dataAvailable = DataAvailable;

            if (null != dataAvailable)
                dataAvailable(samples);
        }
        #endregion

        /// <summary>
        /// Focus group vehicle sends better max min info then PID database so we
        /// should use them for any FOCUSGROUP log files
        /// </summary>
        /// <param name="pids"></param>
        /// <param name="ranges"></param>
        private void FOCUSGROUP_AssignFileBasedMinMax(List<IPid> pids, Tuple<double, double>[] ranges)
        {
            // Iterates the Pids field, and ranges[i] is the min/max of data column i, matching
            // Pids[i].
            for (int i = 0; i < Pids.Count; ++i)
            {
                var pid = (LorsatixPid)Pids[i];
                // An existing ScalarMetadata has its bounds overwritten; otherwise a new one is
                // added.
                var range = pid.GetTypedMetadata<ScalarMetadata>();
                if (null == range)
                    pid.Metadata.Add(new ScalarMetadata(ranges[i].Item1, ranges[i].Item2));
                else
                {
                    range.MinimumValue = ranges[i].Item1; range.MaximumValue = ranges[i].Item2;
                }
            }
        }
        private Tuple<double, double>[] FOCUSGROUP_GetMinAndMax(StreamReader reader)
        {
            // The reader has to be seekable here; the whole file is scanned and then rewound for
            // the header read that follows.
            reader.BaseStream.Seek(0, SeekOrigin.Begin);
            IEnumerator<string> iter = FileLineEnumerator.Go(reader);
            iter.MoveNext();
            iter.MoveNext();    // skip first two lines, headers.

            Tuple<double, double>[] FOCUSGROUP_PIDS_MAXMIN_FROM_FILE = null;
            while (iter.MoveNext())
            {
                string[] toks = iter.Current.Split(',').Skip(1).ToArray();    // remove timestamp
                if (FOCUSGROUP_PIDS_MAXMIN_FROM_FILE == null)
                {
                    // Sized from the first data row; each entry starts at (MaxValue, MinValue) so
                    // the first parsed value sets both bounds, and columns that never parse keep
                    // these extremes.
                    FOCUSGROUP_PIDS_MAXMIN_FROM_FILE = Enumerable.Range(0, toks.Length).Select(_ => new Tuple<double, double>(double.MaxValue, double.MinValue)).ToArray();
                }

                for (int i = 0; i < toks.Length; ++i)
                {
                    double sample;
                    if (double.TryParse(toks[i], NumberStyles.Float, CultureInfo.InvariantCulture, out sample))
                        FOCUSGROUP_PIDS_MAXMIN_FROM_FILE[i] = new Tuple<double, double>(Math.Min(FOCUSGROUP_PIDS_MAXMIN_FROM_FILE[i].Item1,sample), Math.Max(FOCUSGROUP_PIDS_MAXMIN_FROM_FILE[i].Item2, sample));
                }
            }

            // With no data rows the result stays null.
            reader.BaseStream.Seek(0, SeekOrigin.Begin);
                
            return FOCUSGROUP_PIDS_MAXMIN_FROM_FILE;
        }
        #region Private methods
        /// <summary>
        /// Returns null at end of file, an empty array for a line with at most one field, and
        /// otherwise one sample per non-blank cell.
        /// </summary>
        private CachedSample[] LoadOneMoment(IEnumerator<string> lineIterator, IList<IPid> pids, Dictionary<IPid, CachedSample> lastValues)
        {
            if(lineIterator.MoveNext())
            {
                List<CachedSample> outval = new List<CachedSample>();
                string[] tokens = lineIterator.Current.Split(new char[] { ',' });

                if (tokens.Length > 1) // check for minimum size
                {
                    var timestamp = ParseTimeStamp(tokens[0]);             // first column is time,no header
                    var stream_samples = tokens.Skip(1).Select(tok => {
                            if (!String.IsNullOrWhiteSpace(tok))
                                return (float?)float.Parse(tok, CultureInfo.InvariantCulture);
                            else
                                return null;
                        }).ToArray();
                    // pidOrdinal advances for blank cells too, so cell position maps to PID
                    // position: "100,1.5,,2" gives pids[0]=1.5 and pids[2]=2.
                    int pidOrdinal = 0;
                    List<CachedSample> measurements = stream_samples
                        .Select(samp => {
                            CachedSample bundle = null;
                            if (samp != null)
                                bundle = new CachedSample(new DaqSample<double>(pids[pidOrdinal], timestamp, samp.Value), false);
                            ++pidOrdinal;
                            return bundle;
                        })
                        .Where(nin => nin != null)
                        .ToList();

                    outval.AddRange(measurements);
                }
                return outval.ToArray();
            }
            return null;
        }

        /// <summary>
        /// The first sample for a PID always passes. A repeat of the same value passes only once it
        /// is at least 1 s newer than the last reported one, e.g. 5 at 0 s is reported, 5 at 0.5 s
        /// is dropped and 5 at 1.0 s is reported.
        /// </summary>
        private CachedSample[] FilterRedundant(CachedSample[] allFields, Dictionary<IPid, CachedSample> lastValues)
        {
            var samples = new List<CachedSample>();

            for (int i = 0; i < allFields.Length; ++i)
            {
                var current = allFields[i];

                // See if this is a new record
                if (!lastValues.ContainsKey(current.Pid))
                {
                    // Record new record and include it in output values
                    lastValues.Add(current.Pid, current);
                    samples.Add(current);
                }
                else
                {
                    var previousSample = ((DaqSample<double>)lastValues[current.Pid].Source);
                    var currSample = ((DaqSample<double>)current.Source);

                    bool shouldReport = true;
                    // Check the  value isn't a different, and isn't now or never
                    bool StreamValuesAreEquals = previousSample.Value == currSample.Value;
                    double secondsBetween = (currSample.Timestamp - previousSample.Timestamp).TotalSeconds;

                    if (!StreamValuesAreEquals) // different values are OK
                    {
                        samples.Add(current);
                    }
                    else if (secondsBetween >= 1)  // filter out duplicate values within a second
                    {
                        samples.Add(current);
                    }
                    else
                        shouldReport = false; // Ignore the values

                    // Dropped samples do not update the stored one, so the one-second window is
                    // measured from the last reported sample.
                    if (shouldReport)
                        lastValues[current.Pid] = current;                 // keep timestamp current
                }
            }
            return samples.ToArray();
        }

        #endregion

        #region IDaqParameterizedActor
        /// <summary>
        /// Arguments of any other type throw; any failure while opening the stream or parsing
        /// headers is rethrown with the file path, or "from stream".
        /// </summary>
        public IDaqActor CreateWithArguments(object arguments_)
        {
            if (!(arguments_ is OpenDaqLogFileMessage))
                throw new InvalidOperationException("CsvLogProvider with args: arguments are not a OpenDaqLogFileMessage!");

            var arguments = (OpenDaqLogFileMessage)arguments_;

            try
            {
                StreamReader reader = null;
                Stream logFileStream = null;
                Stream tmpStrm = arguments.GetStream();

                if (reader != null)
                {
                    reader.Close();
                    reader = null; logFileStream = null;
                }

                logFileStream = tmpStrm;
                // UTF-8 with byte-order-mark detection and a 512-byte buffer; LeaveStreamOpen
                // decides whether disposing the reader closes the stream.
                reader = new StreamReader(logFileStream, Encoding.UTF8, true, 512, arguments.LeaveStreamOpen); // StreamReader takes over stream lifetime.
                return new CsvLogProvider(arguments, logFileStream, reader);
            }
            catch(Exception e)
            {
                string name = arguments.FilePath ?? "from stream";
                throw new LorsatixDaqLogException("Loading " + name + " failed, see inner exception for details", e);
            }
        }

        private DateTime ParseTimeStamp(string time)
        {
            // Numeric formats are offsets from DateTime's default value: "1500" in milliseconds
            // and "1.5" in seconds both give 00:00:01.5 on that first day.
            switch (_typeOfTimestamps)
            {
                case TypeOfTimeStamps.MillisecondsFormat:
                    int tmp;
                    if(int.TryParse(time,out tmp))
                        return (new DateTime()).AddMilliseconds(tmp);
                    break;
                case TypeOfTimeStamps.SecondsFormat:
                    double dubltmp;
                    if (double.TryParse(time, NumberStyles.Float, CultureInfo.InvariantCulture, out dubltmp))
                        return (new DateTime()).AddSeconds(dubltmp);                       

                    break;
                case TypeOfTimeStamps.DateTimeFormat:
                    DateTime start;
                    // Expects hours, minutes, seconds and milliseconds separated by colons, e.g.
                    // "13:05:07:250"; the parse uses the current culture.
                    if(DateTime.TryParseExact(time, "H:mm:ss:fff",null, DateTimeStyles.None,out start))
                        return start;

                    break;
            }
            // Any cell that fails its format's parse ends playback with this exception.
            throw new Exception("Could not parse timestamps in CSV: " + time);
           
        }
        #endregion
    }
}
