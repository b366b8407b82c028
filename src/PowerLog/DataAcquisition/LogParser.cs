/*
 * Reads a comma-separated log with five header rows per column: "source\name", type info,
 * guidance, SI unit and English unit. Each data line that follows holds a time in seconds and then
 * the values. EnumeratedPids parses the header once and fills PidColumns, which maps each PID to
 * its column; the sampling methods use both to build DaqSample<double> arrays. TrySampleAtTime and
 * Seek share NextLineBuffer, a line already read but not yet consumed. Reset rewinds the stream
 * and clears that buffer.
 */
namespace DataAcquisition
{
    using Interfaces;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;
    using System;
    using System.Globalization;
    using UnitConversion.Unit;

    public class LogParser : IDaqStreamParser
    {
        public Stream DaqStream { get; private set; } // The .daq file to sample from 

        private StreamReader LogStream
        {
            // Created on first use over DaqStream; Close sets it to null, so the next access wraps
            // DaqStream again.
            get => _LogStream ?? (_LogStream = new StreamReader(DaqStream));
            set => _LogStream = value;
        }

        private StreamReader _LogStream; // Stream reader pointing at the base stream

        /// <summary>
        /// Contains all of the PIDs that were parsed out of the log file.
        /// </summary>
        private IEnumerable<IPid> EnumeratedPids
        {
            get => _EnumeratedPids ?? (_EnumeratedPids = EnumeratePidsFromStream());
            set => _EnumeratedPids = value;
        }

        private IEnumerable<IPid> _EnumeratedPids; // Enumerated .daq list of PIDs
        /// <summary>
        /// Positions count the time column as 0, which is why the value lookups subtract 1.
        /// </summary>
        private List<int> PidColumns = new List<int>(); // Column index of each enumerated PID
        private string NextLineBuffer; // Buffer containing the next line to parse.
        private const int HeaderLineCount = 5; // Number of header lines in the file

        public LogParser(Stream logStream) 
            => DaqStream = logStream; 


        public IEnumerable<IPid> EnumeratePids()
            => EnumeratedPids;


        /// <summary>
        /// Consumes lines while their time is before the requested time and returns the last one
        /// consumed. Example: with lines at 0.0, 0.5 and 1.0 and a request for 0.8 s, it returns
        /// the 0.5 line and leaves the 1.0 line buffered. If the first line is already at or past
        /// the request, it returns true and leaves daqSamples unchanged. It returns false only when
        /// nothing is buffered and the stream is at its end.
        /// </summary>
        public bool TrySampleAtTime(TimeSpan timeFromStreamStart, ref IDaqSample[] daqSamples)
        {
            if (NextLineBuffer == null && LogStream.EndOfStream) return false;

            NextLineBuffer = NextLineBuffer ?? LogStream.ReadLine();
            var splitStringLine = NextLineBuffer.Split(',');
            double currentTimeStamp = 0;
            // TryParse sets the value to 0 on failure, so a non-numeric first field is read as
            // time zero.
            double.TryParse(splitStringLine[0], NumberStyles.Float, CultureInfo.InvariantCulture, out currentTimeStamp);
            TimeSpan currentDaqEpoch = ToTimeSpan(currentTimeStamp);
            string[] sampleAtTime = null;
            while (NextLineBuffer != null && currentDaqEpoch < timeFromStreamStart)
            {
                sampleAtTime = splitStringLine;
                NextLineBuffer = LogStream.ReadLine();
                if (NextLineBuffer == null) break;
                splitStringLine = NextLineBuffer.Split(','); 
                double.TryParse(splitStringLine[0], NumberStyles.Float, CultureInfo.InvariantCulture, out currentTimeStamp);
                currentDaqEpoch = ToTimeSpan(currentTimeStamp);
            }

            if (sampleAtTime == null || sampleAtTime.Length == 0) return true;            

            double.TryParse(sampleAtTime[0], NumberStyles.Float, CultureInfo.InvariantCulture, out currentTimeStamp);
            double[] values = sampleAtTime.Skip(1).Select((value) => double.Parse(value, CultureInfo.InvariantCulture)).ToArray();

            // Seconds are truncated to milliseconds and scaled to ticks: 1.2345 s becomes 1234 ms,
            // or 12,340,000 ticks counted from DateTime.MinValue.
            daqSamples = EnumeratedPids.Select((pid, index) => new DaqSample<double>(pid, new DateTime((int)(currentTimeStamp * 1000) * 10000L), values[PidColumns[index] - 1])).ToArray();
            return true;
        }

        /// <summary>
        /// Same conversion as the sample timestamps: 1.2345 gives a TimeSpan of 1.234 s.
        /// </summary>
        private TimeSpan ToTimeSpan(double currentTimeStamp)
            => new TimeSpan((int)(currentTimeStamp * 1000) * 10000L);
        

        /// <summary>
        /// Reads the next raw line and ignores NextLineBuffer; a value field that is not numeric
        /// makes double.Parse throw.
        /// </summary>
        public bool TryNextLine(ref IDaqSample[] daqSamples)
        {
            if (LogStream.EndOfStream) return false;
            var splitStringLine = LogStream.ReadLine().Split(',');
            double currentTimeStamp = 0;
            double.TryParse(splitStringLine[0], NumberStyles.Float, CultureInfo.InvariantCulture, out currentTimeStamp);
            double[] values = splitStringLine.Skip(1).Select((value) => double.Parse(value, CultureInfo.InvariantCulture)).ToArray();
         
            daqSamples = EnumeratedPids.Select((pid, index) => new DaqSample<double>(pid, new DateTime((int)(currentTimeStamp * 1000) * 10000L), values[PidColumns[index] - 1])).ToArray();
            return true;
        }

        public void Close()
        {
            LogStream.Close();
            LogStream.Dispose();
            LogStream = null;
        }

        public void Reset()
        {
            // The base stream must be seekable. DiscardBufferedData is needed because StreamReader
            // reads ahead, and without it reads would carry on from stale buffered text.
            LogStream.BaseStream.Position = 0;
            LogStream.DiscardBufferedData();
            NextLineBuffer = null;
        }

        public void Dispose()
        {
            // If no reader was ever created, the raw stream is disposed directly; otherwise
            // disposing the StreamReader also closes the stream it wraps.
            if (_LogStream == null) { DaqStream?.Dispose(); return; }
            LogStream.Close();
            LogStream.Dispose();
        }

        /// <summary>
        /// Offsets are measured from the first data line's timestamp. The loop stops at the first
        /// line whose offset is strictly greater than SeekPosition and buffers it. Example: with a
        /// first time of 10.0 and a 2 s seek, the 12.0 line (offset 2 s) is passed over and the
        /// 12.5 line is buffered. If no line qualifies, the stream ends up at its end with nothing
        /// buffered.
        /// </summary>
        public void Seek(TimeSpan SeekPosition)
        {
            Reset();
            for (int i = 0; i < HeaderLineCount; i++)
                LogStream.ReadLine();
            bool zeroed = false;
            TimeSpan zeroTime = TimeSpan.Zero;
            while (!LogStream.EndOfStream)
            {
                string line = LogStream.ReadLine();
                if (double.TryParse(line.Split(',')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
                { 
                    TimeSpan curTime = ToTimeSpan(seconds);
                    if (!zeroed)
                    {
                        zeroTime = curTime;
                        zeroed = true;
                    }
                    else
                    {
                        long span = curTime.Ticks - zeroTime.Ticks;
                        if(SeekPosition.Ticks < span)
                        {
                            NextLineBuffer = line;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Columns starting with "#" or without a backslash get no PID. A header of "Engine\Rpm"
        /// gives source "Engine", name "Rpm" and provider "LogReader". Type info "Boolean" adds
        /// boolean metadata, "Descrete:a/b/c" adds enum labels, and "Scalar:0/8000" adds a min/max
        /// range with guidance and unit labels keyed by measurement system. Any other type still
        /// keeps its column, with no metadata.
        /// </summary>
        private IEnumerable<IPid> EnumeratePidsFromStream()
        {
            Reset();
            List<IPid> enumeratedPids = new List<IPid>();
            PidColumns.Clear();
            List<string> lines = new List<string>();
            for (int i = 0; i < HeaderLineCount; i++)
                lines.Add(LogStream.ReadLine());
            // Needs all five header rows; a missing row leaves a null entry that Split cannot
            // handle.
            string[] headers = lines[0].Split(',');
            string[] scalars = lines[1].Split(',');
            string[] guidance = lines[2].Split(',');
            string[] siUnitLabel = lines[3].Split(',');
            string[] englishUnitLabel = lines[4].Split(',');
            for (int i = 0; i < headers.Length; i++)
            {
                if (headers != null && !headers[i].StartsWith("#"))
                {
                    var splitProviderAndPid = headers[i].Split('\\');
                    if (splitProviderAndPid.Length > 1)
                    {
                        LogPid pid = new LogPid("LogReader", splitProviderAndPid[1], splitProviderAndPid[0]);
                        string[] scalarInfo = scalars[i].Split(':');
                        switch (scalarInfo[0])
                        {
                            case "Boolean":
                                pid.Metadata.Add(new BooleanPidMetadata());
                                break;
                            case "Descrete":
                                pid.Metadata.Add(new EnumPidMetadata(scalarInfo[1].Split('/')));
                                break;
                            case "Scalar":
                                var rangeValues = scalarInfo[1].Split('/');
                                Dictionary<string, string> UnitLabel = new Dictionary<string, string>();
                                if (!siUnitLabel[i].IsNullOrWhiteSpace())
                                    UnitLabel[MeasurementSystem.Metric.ToString()] = siUnitLabel[i];
                                if (!englishUnitLabel[i].IsNullOrWhiteSpace())
                                    UnitLabel[MeasurementSystem.English.ToString()] = englishUnitLabel[i];
                                pid.Metadata.Add(new ScalarMetadata(double.Parse(rangeValues[0], CultureInfo.InvariantCulture), double.Parse(rangeValues[1], CultureInfo.InvariantCulture), guidance[i], UnitLabel));
                                break;
                        }
                        PidColumns.Add(i);
                        enumeratedPids.Add(pid);
                    }
                }
            }

            return enumeratedPids;
        }
    }
}
