// Stand-in for the Pritatia EFI datalog SDK's ChartData: loads a plain datalog file of this stand-in's own, a
// text file of tab-separated records, one a line ('#' starts a comment):
//   source   <source id>  <serial number>
//   channel  <source id>  <channel id>  <label>  <units>  <format>  <min>  <max>     (min, max may be empty)
//   sample   <source id>  <time ms>  <value of the source's first channel>  <second channel> ...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Pritatia.Efi.Datalog.Charts.Channels;

namespace Pritatia.Efi.Datalog.Charts
{
    public class ChartData : IDisposable
    {
        private readonly Uri _source;

        public ChartData(Uri source)
        {
            _source = source;
        }

        public bool Loaded { get; private set; }

        public IList<ScalarChannelSource> Sources { get; } = new List<ScalarChannelSource>();

        /// <summary>Every channel of every source, in the order of the file.</summary>
        public IList<Channel<float>> Channels { get; } = new List<Channel<float>>();

        /// <summary>The sample times (ms) of each source, by source id; a channel's samples follow them.</summary>
        public IDictionary<uint, IList<double>> SourceTimeSeries { get; } = new Dictionary<uint, IList<double>>();

        /// <summary>The time (ms) of the log's first sample.</summary>
        public double StartTimeMs { get; private set; }

        public void Load(IProgress<double> progress)
        {
            Dispose();
            var lines = File.ReadAllLines(_source.LocalPath);
            for (int n = 0; n < lines.Length; ++n)
            {
                if (lines[n].Trim().Length == 0 || lines[n].StartsWith("#"))
                {
                    continue;
                }

                var fields = lines[n].Split('\t');
                try
                {
                    Read(fields);
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is KeyNotFoundException)
                {
                    throw new InvalidDataException(_source.LocalPath + " line " + (n + 1) + ": " + e.Message, e);
                }
            }

            var starts = SourceTimeSeries.Values.Where(t => t.Count > 0).Select(t => t[0]).ToList();
            StartTimeMs = starts.Count > 0 ? starts.Min() : 0;
            Loaded = true;
            progress?.Report(1.0);
        }

        private void Read(string[] fields)
        {
            switch (fields[0])
            {
                case "source":
                    var source = new ScalarChannelSource(ParseId(fields[1]), ulong.Parse(fields[2], CultureInfo.InvariantCulture));
                    Sources.Add(source);
                    SourceTimeSeries[source.Id] = new List<double>();
                    break;
                case "channel":
                    var owner = Sources.First(s => s.Id == ParseId(fields[1]));
                    var channel = new Channel<float>(ParseId(fields[2]), owner)
                    {
                        Label = fields[3],
                        Units = fields[4],
                        Format = fields[5],
                        Min = ParseLimit(fields[6]),
                        Max = ParseLimit(fields[7])
                    };
                    owner.Channels.Add(channel);
                    Channels.Add(channel);
                    break;
                case "sample":
                    var id = ParseId(fields[1]);
                    var channels = Sources.First(s => s.Id == id).Channels;
                    if (fields.Length != channels.Count + 3)
                    {
                        throw new FormatException("a sample needs one value for each of the source's " + channels.Count + " channels");
                    }

                    SourceTimeSeries[id].Add(double.Parse(fields[2], CultureInfo.InvariantCulture));
                    for (int i = 0; i < channels.Count; ++i)
                    {
                        channels[i].Samples.Add(float.Parse(fields[i + 3], CultureInfo.InvariantCulture));
                    }
                    break;
                default:
                    throw new FormatException("unknown record '" + fields[0] + "'");
            }
        }

        private static uint ParseId(string field) => uint.Parse(field, CultureInfo.InvariantCulture);

        private static double? ParseLimit(string field) =>
            string.IsNullOrWhiteSpace(field) ? (double?)null : double.Parse(field, CultureInfo.InvariantCulture);

        public void Dispose()
        {
            Sources.Clear();
            Channels.Clear();
            SourceTimeSeries.Clear();
            Loaded = false;
        }
    }
}
