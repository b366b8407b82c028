using Common;
using DataAcquisition;
using DataAcquisition.Interfaces;
using DataAcquisition.LogReaderProvider;
using DataAcquisition.Message;
using DataAcquisition.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace PowerLog.Tests
{
    public class DataAcquisitionEngineTests
    {
        // The values of a stream without its repeats: playback sends the current row on every tick.
        private static IEnumerable<T> Changes<T>(IEnumerable<T> values)
        {
            return values.Where((v, i) => i == 0 || !Equals(v, values.ElementAt(i - 1)));
        }

        private static readonly string DaqLog = Path.Combine(AppContext.BaseDirectory, "Data", "drive.daq");

        [Fact]
        public void DaqBufferAnswersRangeClosestLatestAndExtremes()
        {
            var rpm = new LogPid("LogReader", "RPM", "Engine");
            var ect = new LogPid("LogReader", "ECT", "Engine");
            var buffer = new DaqBuffer(new IPid[] { rpm, ect });
            var t0 = DateTime.Today;
            foreach (var (s, v) in new[] { (2, 1500.0), (0, 800.0), (1, 900.0), (3, 700.0) })
            {
                buffer.AddEntry(new DaqBuffer.Elem(rpm, t0.AddSeconds(s), v));
            }

            Assert.Equal(new[] { 800.0, 900, 1500, 700 }, buffer.GetSortedDataSnapshot(rpm).Select(e => e.Value));
            Assert.Equal(new[] { 900.0, 1500 }, buffer.GetSortedDataSnapshot(rpm, t0.AddSeconds(0.5), t0.AddSeconds(2.5)).Select(e => e.Value));
            Assert.Equal(1500, buffer.ClosestEntry(rpm, t0.AddSeconds(2.2)).Value);
            Assert.Equal(700, buffer.LatestEntry(rpm).Value);
            Assert.Equal((700.0, 1500.0), (buffer.Min(rpm), buffer.Max(rpm)));
            Assert.Equal((4, 0), (buffer.EntryCount(rpm), buffer.EntryCount(ect)));

            buffer.ClearEntries();
            buffer.AddEntry(new DaqBuffer.Elem(rpm, t0, 1000));
            Assert.Equal((1000.0, 1000.0), (buffer.Min(rpm), buffer.Max(rpm)));
        }

        [Fact]
        public void LogReaderPlaysADaqLogInRealTimeToItsSubscribers()
        {
            var ended = new ManualResetEventSlim();
            var daq = DILocator.Instance.One<IDataAcquisition>();
            var observable = new DaqObservable(daq.Locate("LogReader", new LogReaderProviderArguments(DaqLog, e => ended.Set())), "log", "test", false);
            IPid[] pids = null;
            observable.Enumerate((p, e) => pids = p.ToArray());
            Assert.Equal(new[] { "RPM", "FanOn", "Gear" }, pids.Select(p => p.Name));
            Assert.Equal(8000, pids[0].GetTypedMetadata<ScalarMetadata>().MaximumValue);

            var rpm = new List<double>();
            var fan = new List<bool>();
            var gear = new List<string>();
            observable.SubscribeNumeric(pids[0], rpm.Add);
            observable.SubscribeBoolean(pids[1], fan.Add);
            observable.SubscribeEnumerated(pids[2], gear.Add);
            observable.Start();
            observable.SendMessage(new PlayDaqStreamMessage());

            Assert.True(ended.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { 800.0, 812, 1500, 900 }, Changes(rpm));
            Assert.Equal(new[] { false, true, false }, Changes(fan));
            Assert.Equal(new[] { "P", "D", "N" }, Changes(gear));
            observable.DisposeChannel("log");
            Assert.Equal(new[] { "log" }, observable.NamesOfAvailableChannels);
            observable.Dispose();
        }

        [Fact]
        public void LogParserWaitsForTheFirstRowOfALogThatStartsLater()
        {
            var log = string.Join("\n", File.ReadLines(DaqLog).Take(5)) + "\n5.00,800,0,0\n5.10,812,1,3\n";
            var parser = new LogParser(new MemoryStream(Encoding.ASCII.GetBytes(log)));
            parser.EnumeratePids();
            IDaqSample[] samples = null;
            Assert.True(parser.TrySampleAtTime(TimeSpan.FromSeconds(0.05), ref samples));
            Assert.Null(samples);
            Assert.True(parser.TrySampleAtTime(TimeSpan.FromSeconds(5.05), ref samples));
            Assert.Equal(800, ((DaqSample<double>)samples[0]).Value);
        }

        [Fact]
        public void LogReaderPausesSeeksAndResets()
        {
            var daq = DILocator.Instance.One<IDataAcquisition>();
            var channel = daq.Locate("LogReader", new LogReaderProviderArguments(DaqLog, null)).Build();
            IPid[] pids = null;
            channel.EnumeratePids((p, e) => pids = p.ToArray());
            channel.ApplyChanges(PidChangeset.Start(pids));
            var frames = new List<IDaqSample[]>();
            channel.Start(frames.Add);
            Thread.Sleep(150);
            channel.SendMessage(new PauseDaqStreamMessage());
            Thread.Sleep(200);
            var paused = frames.Count;
            Thread.Sleep(200);
            Assert.Equal(paused, frames.Count);

            channel.SendMessage(new SeekDaqStreamMessage { seekTime = TimeSpan.FromSeconds(0.15) });
            frames.Clear();
            channel.SendMessage(new PlayDaqStreamMessage());
            Thread.Sleep(500);
            channel.SendMessage(new PauseDaqStreamMessage());
            Assert.Equal(new[] { 1500.0, 900 }, Changes(frames.Select(f => ((DaqSample<double>)f[0]).Value)));

            Thread.Sleep(100);
            channel.SendMessage(new ResetDaqStreamMessage());
            frames.Clear();
            channel.SendMessage(new PlayDaqStreamMessage());
            Thread.Sleep(500);
            Assert.Equal(800, ((DaqSample<double>)frames[0][0]).Value);
            channel.Dispose();
        }
    }
}
