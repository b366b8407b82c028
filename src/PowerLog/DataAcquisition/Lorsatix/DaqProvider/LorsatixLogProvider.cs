/*
 * Replays a parsed Lorsatix data log as batches of timed samples for the acquisition pipeline. A
 * shared exported instance works as a factory: CreateWithArguments opens the file named in an
 * OpenDaqLogFileMessage and builds a per-file instance that holds the message and the parsed file.
 * On that instance, EnumeratePids loads pid definitions from the file into Pids, and this must
 * happen before Start, because LoadPidData matches only those stored pids to the file's value
 * series. In whole-file playback, Start merges all series by timestamp and raises DataAvailable
 * once per time step with the samples at that time. It then calls OnComplete on the message.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Common.Interfaces;
using DataAcquisition.Common;
using DataAcquisition.Common.Message;
using DataAcquisition.Lorsatix.Exceptions;
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Lorsatix.Pid.Loader;
using DataAcquisition.Lorsatix.Pid.Metadata;
using DataAcquisition.Interfaces;
using DataLogging.Lorsatix;
using static System.String;

namespace DataAcquisition.Lorsatix.DaqProvider
{
    /// <summary>
    /// With the shared creation policy, the container keeps one instance of this class. That
    /// instance is built by the parameterless constructor and creates per-file providers through
    /// CreateWithArguments.
    /// </summary>
    [Export(typeof(IDaqInjectableComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LorsatixLogProvider : IDaqProvider, IDaqParameterizedActor, IDaqMessageHandler
    {
        public string Name => Common.DataAcquisitionActorNames.LorsatixLogProvider;
        public event ChannelDaqDelegate DataAvailable;
        protected void NotifyDataAvailable(CachedSample[] samples) => DataAvailable?.Invoke(samples);

        /// <summary>
        /// Instances built in CreateWithArguments are passed to Di.Satisfy after construction.
        /// EnumeratePids needs PidLoaderLocator to be set, or the lookup fails inside its try block
        /// and is reported through the callback.
        /// </summary>
        [Import] private IPidLoaderLocator PidLoaderLocator { get; set; }
        [Import] private IDI Di { get; set; }
        private OpenDaqLogFileMessage OpenMessage;
        private LorsatixDataLogFile LogFile;
        Dictionary<int, int> indexchange = new Dictionary<int, int>();

        List<string> PidNames = new List<string>();
        /// <summary>
        /// EnumeratePids fills this list and LoadPidData reads it. It only grows, so a second
        /// enumeration adds the loaded pids again.
        /// </summary>
        private List<LorsatixPid> Pids = new List<LorsatixPid>();
        private List<string> Units = new List<string>();

        internal LorsatixLogProvider()
        {
        }

        /// <summary>
        /// Used for per-file providers. OpenMessage drives Start's playback style and completion,
        /// and LogFile supplies parameters and value series.
        /// </summary>
        internal LorsatixLogProvider(OpenDaqLogFileMessage openMessage, LorsatixDataLogFile logFile)
        {
            OpenMessage = openMessage;
            LogFile = logFile;
        }
        #region IDaqProvider Members
        /// <summary>
        /// Accepts and ignores every changeset; nothing is applied to the channel.
        /// </summary>
        public void ApplyChanges(IDaqChannel channel, PidChangeset changeset)
        {
        }
        /// <summary>
        /// Dispose all resources held onto by this object.
        /// </summary>
        public void Dispose()
        {
        }
        public void EnumeratePids(IEnumerable<IPid> pids, EnumerationDelegate onEnumeration)
        {
            // A missing file, or one with no parameters, returns the caller's pids unchanged with
            // no error.
            if (LogFile == null || LogFile.Parameters == null || LogFile.Parameters.Length == 0)
            {
                onEnumeration(pids, null);
                return;
            }

            try
            {
                // The loader is looked up under the LorsatixProvider actor name, not this
                // provider's own Name.
                var pidLoader = PidLoaderLocator.Locate(Common.DataAcquisitionActorNames.LorsatixProvider);

                var args = new LogPidLoaderDetails(LogFile);
                var newPids = pidLoader.LoadOrSupplementPids(args, null);
                Pids.AddRange(newPids.Cast<LorsatixPid>());
                // The callback receives the caller's pids followed by every stored Lorsatix pid,
                // including those from earlier calls.
                onEnumeration(pids.Concat(Pids), null);
            }
            catch (Exception e)
            {
                // Failures are not rethrown. The callback gets a null pid list together with the
                // exception.
                onEnumeration(null, e);
            }
        }
        #endregion


        /// <summary>
        /// Makes Start run at most once per instance, even if it returns early.
        /// </summary>
        private bool IsStarted = false;

        /// <summary>
        /// Playback cursor for one pid: its value series, the position of the next value to emit,
        /// and the running range of emitted values.
        /// </summary>
        private class PidData
        {
            public LorsatixPid Pid;
            public int NowIndex;
            public LorsatixLogValue[] Values;
            public bool HasValues;
            public bool IsDataFromPackedPid;
            /// <summary>
            /// These start at the opposite extremes, so the first emitted double replaces both.
            /// </summary>
            public double ScalarMin = double.MaxValue;
            public double ScalarMax = double.MinValue;
        }
        public void Start()
        {
            if (IsStarted) return;
            IsStarted = true;
            // Other playback styles do nothing beyond setting IsStarted.
            if (OpenMessage.PlaybackStyle == OpenLogArguments.Playback.DumpWholeFile)
            {
                List<PidData> pidDatas = LoadPidData().ToList();
                // No pid has at least two values, so completion is signalled without raising any
                // data.
                if (pidDatas.Count == 0)
                {
                    OpenMessage.OnComplete();
                    return;
                }
                // Sample timestamps are begin plus each value's TimeMs, with begin at local
                // midnight today.
                DateTime begin = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                int begiTimeMs = pidDatas.Select(i => i.Values[0].TimeMs).Min();
                // This keeps negative times at or after midnight. For example, an earliest first
                // time of -500 gives begin 00:00:00.500, and that sample lands at 00:00:00.000.
                if (begiTimeMs < 0)
                    begin += TimeSpan.FromMilliseconds(Math.Abs(begiTimeMs));

                int currentTime = -1;
                int nextTime = pidDatas[0].Values[0].TimeMs;
                int nextTimesecond = pidDatas[0].Values[1].TimeMs;
                // values[i] marks that pid i's current value is due in the batch built on the next
                // pass.
                bool[] values = new bool[pidDatas.Count];

                // Finds the earliest first time (nextTime) and the next later time among every
                // pid's first two values (nextTimesecond). Example: series starting [10,20],
                // [5,30] and [10,15] give nextTime 5 and nextTimesecond 10.
                for (int i = 1; i < pidDatas.Count; i++)
                {
                    int t = pidDatas[i].Values[0].TimeMs;
                    int t1 = pidDatas[i].Values[1].TimeMs;
                    if (t < nextTime)
                    {
                        nextTimesecond = nextTime;
                        nextTime = t;
                        if (t1 < nextTimesecond)
                        {
                            nextTimesecond = t1;
                        }
                    }
                    else if (t > nextTime && t < nextTimesecond)
                    {
                        nextTimesecond = t;
                    }
                    else if (t1 < nextTimesecond)
                    {
                        nextTimesecond = t1;
                    }
                }
                bool processing = false;
                for (int i = 0; i < pidDatas.Count; i++)
                {
                    // Marks the pids whose first value is at the earliest time. These form the
                    // first batch.
                    values[i] = (pidDatas[i].Values[0].TimeMs == nextTime);
                    if (values[i]) processing = true;
                }
                while (processing)
                {
                    // The samples emitted in this pass belong to the previous step. currentTime is
                    // the step being scheduled for the next batch, and nextTimesecond is rebuilt
                    // as the smallest time after it.
                    currentTime = nextTimesecond;
                    nextTimesecond = int.MaxValue;
                    List<IDaqSample> samples = new List<IDaqSample>();
                    for (int i = 0; i < pidDatas.Count; i++)
                    {
                        if (pidDatas[i].HasValues)
                        {
                            // An unmarked pid gets marked if its pending value falls on
                            // currentTime. Otherwise its pending time competes for nextTimesecond.
                            if (!values[i])
                            {
                                values[i] = false;
                                if (pidDatas[i].Values[pidDatas[i].NowIndex].TimeMs == currentTime)
                                {
                                    values[i] = true;
                                    if (pidDatas[i].NowIndex + 1 < pidDatas[i].Values.Length && pidDatas[i].Values[pidDatas[i].NowIndex + 1].TimeMs < nextTimesecond)
                                        nextTimesecond = pidDatas[i].Values[pidDatas[i].NowIndex + 1].TimeMs;
                                }
                                else if (pidDatas[i].Values[pidDatas[i].NowIndex].TimeMs < nextTimesecond)
                                    nextTimesecond = pidDatas[i].Values[pidDatas[i].NowIndex].TimeMs;
                            }
                            else
                            {
                                if (TryGetDaqSample(begin, pidDatas[i], pidDatas[i].Values[pidDatas[i].NowIndex], out var sample))
                                {
                                    samples.Add(sample);
                                    // Only double samples can move the range. Any other sample
                                    // yields an extreme value that leaves min and max unchanged.
                                    pidDatas[i].ScalarMin = Math.Min(pidDatas[i].ScalarMin, (sample as DaqSample<double>)?.Value ?? double.MaxValue);
                                    pidDatas[i].ScalarMax = Math.Max(pidDatas[i].ScalarMax, (sample as DaqSample<double>)?.Value ?? double.MinValue);
                                }
                                pidDatas[i].NowIndex++;
                                // The pid's series is used up. Its range is written to its
                                // ScalarMetadata, if it has one, and it drops out of later passes.
                                if (pidDatas[i].NowIndex == pidDatas[i].Values.Length)
                                {
                                    // The range is written only when the batch built so far holds
                                    // at least one sample.
                                    if(samples.Count > 0)
                                    {
                                        ScalarMetadata metadata = pidDatas[i].Pid.GetTypedMetadata<ScalarMetadata>();
                                        if (metadata != null)
                                        {
                                            metadata.MinimumValue = pidDatas[i].ScalarMin;
                                            metadata.MaximumValue = pidDatas[i].ScalarMax;
                                        }
                                    }
                                    pidDatas[i].HasValues = false;
                                    values[i] = false;
                                    continue;
                                }
                                else
                                    values[i] = false;
                                // After advancing, the new current value is checked against
                                // currentTime in the same way as for an unmarked pid.
                                if (pidDatas[i].Values[pidDatas[i].NowIndex].TimeMs == currentTime)
                                {
                                    values[i] = true;
                                    if (pidDatas[i].NowIndex + 1 < pidDatas[i].Values.Length && pidDatas[i].Values[pidDatas[i].NowIndex + 1].TimeMs < nextTimesecond)
                                        nextTimesecond = pidDatas[i].Values[pidDatas[i].NowIndex + 1].TimeMs;
                                }
                                else if (pidDatas[i].Values[pidDatas[i].NowIndex].TimeMs < nextTimesecond)
                                    nextTimesecond = pidDatas[i].Values[pidDatas[i].NowIndex].TimeMs;
                            }
                        }
                    }
                    CachedSample[] cached = samples.Select(i => new CachedSample(i, false)).ToArray();
                    // Looping continues while any pid is marked. The batch is raised after this
                    // check, so the final batch is still sent.
                    processing = false;
                    for (int i = 0; i < pidDatas.Count; i++)
                    {
                        if (values[i])
                        {
                            processing = true;
                            break;
                        }
                    }
                    NotifyDataAvailable(cached);
                }
                // Raised once, after the last batch.
                OpenMessage.OnComplete();
            }
        }

        /// <summary>
        /// Evaluated lazily, when Start calls ToList. Only pids with a value series of at least two
        /// entries are kept, because Start reads Values[0] and Values[1] of every entry.
        /// </summary>
        IEnumerable<PidData> LoadPidData()
        {
            return Pids
                .Select(lorsatixPid =>
                {
                    bool isDataFromPackedPid = false;
                    // A direct match needs equal address, serial number, controller module name
                    // and bus id. When both addresses are null, the names must also match.
                    LorsatixLogParameter param = LogFile.Parameters.Where(param => param.Address == lorsatixPid.ParamAddr
                        && (param.Address != null || param.Name == lorsatixPid.Name)
                        && param.SerialNumber == lorsatixPid.SerialNumber
                        && param.ControllerModule?.Name == lorsatixPid.ControllerGroupName
                        && param.ControllerModule?.BusId == lorsatixPid.ControllerBusId).FirstOrDefault();
                    //PidExport的pid只有标准协议的pid，需查找被打包到表格数据中的parameters
                    if (param == null)
                    {
                        // The fallback takes the value series of the host parameter the pid is
                        // packed into. Bus id is not compared here.
                        if (lorsatixPid.HostParamAddr != null)
                        {
                            param = LogFile.Parameters.Where(param => param.Address == lorsatixPid.HostParamAddr
                                                                && param.SerialNumber == lorsatixPid.SerialNumber
                                                                && param.ControllerModule?.Name == lorsatixPid.ControllerGroupName).FirstOrDefault();
                            // This is set even when the host lookup finds nothing. Such an entry
                            // then has no values and is filtered out.
                            isDataFromPackedPid = true;
                        }
                    }

                    return new PidData
                    {
                        Pid = lorsatixPid,
                        NowIndex = 0,
                        Values = param?.Values,
                        HasValues = param?.Values != null && param?.Values?.Length != 0,
                        IsDataFromPackedPid = isDataFromPackedPid
                    };
                })
                .Where(i => i.HasValues && i.Values.Length >= 2);
        }

        /// <summary>
        /// Parses one logged string into a double, applies the pid's conversions and stamps it with
        /// begin plus the value's TimeMs.
        /// </summary>
        bool TryGetDaqSample(DateTime begin, PidData pidData, LorsatixLogValue currentValue, out IDaqSample result)
        {
            LorsatixPid lorsatixPid = pidData.Pid;
            result = null;
            bool success;
            double value = 0;
            string data = currentValue.DataString;
            // A string with a decimal point is read as a decimal number. Anything else is read as
            // hexadecimal.
            if (data.Contains('.'))
            {
                success = double.TryParse(data, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
            }
            else
            {
                data = Regex.Replace(currentValue.DataString, "0x", "", RegexOptions.IgnoreCase);
                long intValue;
                // The guarded cases come first, so unsigned pids of size 1, 2 or 4 parse into a
                // long without sign extension. For example, "FF" gives 255.
                switch (lorsatixPid.Size)
                {
                    case 1 when lorsatixPid.Sign == 0:
                    case 2 when lorsatixPid.Sign == 0:
                    case 4 when lorsatixPid.Sign == 0:
                        success = long.TryParse(data, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out intValue);
                        break;
                    case 1:
                        // Signed hex parsing takes the two's-complement bit pattern. For example,
                        // "FF" gives -1 and "80" gives -128. For size 2, "FFFF" also gives -1.
                        success = sbyte.TryParse(data, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out sbyte sbyteValue);
                        intValue = sbyteValue;
                        break;
                    case 2:
                        success = short.TryParse(data, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out short shortValue);
                        intValue = shortValue;
                        break;
                    case 4:
                        success = int.TryParse(data, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int int32value);
                        intValue = int32value;
                        break;
                    default:
                        // Sizes other than 1, 2 or 4 are parsed as 64-bit hex whatever their sign.
                        success = long.TryParse(data, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out intValue);
                        break;
                }
                if(success)
                {
                    value = intValue;
                }
            };
            if (success)
            {
                // For values taken from a host parameter, the pid's packed-sample resolver, if
                // any, runs before ResolveValue.
                if (pidData.IsDataFromPackedPid && lorsatixPid.ResolveCalculatedFromPackedSample != null)
                {
                    value = lorsatixPid.ResolveCalculatedFromPackedSample.Invoke(value);
                }
                var sampleValue = lorsatixPid.ResolveValue(value);
                DateTime timestamp = begin + TimeSpan.FromMilliseconds(currentValue.TimeMs);
                result = new DaqSample<double>(lorsatixPid, timestamp, sampleValue);
            }

            // On a parse failure, result stays null. Start still advances past the value, so it is
            // skipped.
            return success;
        }

        #region IDaqActor Members
        /// <summary>
        /// Opens the log named in the message and returns a new provider bound to it and to the
        /// message.
        /// </summary>
        public IDaqActor CreateWithArguments(object arguments_)
        {
            if (!(arguments_ is OpenDaqLogFileMessage))
                throw new InvalidOperationException("CsvLogProvider with args: arguments are not a OpenDaqLogFileMessage!");

            LorsatixLogProvider instance = null;
            OpenDaqLogFileMessage arguments = (OpenDaqLogFileMessage)arguments_;
            try
            {
                // The opened file is also stored on this factory instance, so OnMessage here
                // returns the most recently opened file.
                LogFile = new LorsatixDataLogFile();
                LogFile.Open(arguments.FilePath);
                instance = new LorsatixLogProvider(arguments, LogFile);
                Di.Satisfy(instance);
            }
            catch (Exception e)
            {
                // A null FilePath is reported as "from stream"; any loading error is wrapped with
                // the original as inner exception.
                var file = arguments.FilePath ?? "from stream";
                throw new LorsatixDaqLogException($"Loading {file} failed, see inner exception for details", e);
            }
            return instance;
        }
        #endregion
        #region IDaqActorMessageHandler Members
        /// <summary>
        /// Answers GetDataSourceMessage with the parsed log file. All other messages are ignored.
        /// </summary>
        public void OnMessage(IDaqActorMessage message)
        {
            if (message is GetDataSourceMessage getDataMsg)
            {
                getDataMsg.Source = LogFile;
            }
        }
        #endregion
    }
}
