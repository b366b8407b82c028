using Common;
using DataAcquisition;
using DataAcquisition.Common;
using DataAcquisition.Common.Message;
using DataAcquisition.Interfaces;
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Lorsatix.Pid.Loader;
using DataAcquisition.Lorsatix.Pid.Metadata;
using DataAcquisition.Lorsatix.Serialization;
using DataAcquisition.Message;
using DataAcquisition.Models;
using DataLogging.Common;
using DataLogging.Common.Helpers;
using DataLogging.Common.Interfaces;
using DataLogging.Lorsatix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace PowerLog.Tests
{
    public class LogFileTests
    {
        internal static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);

        internal static string TempFile(string extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);

        /// <summary>
        /// Opens a log as the program does (LogFileOpener's channel), or, given transformers, as a caller of the
        /// library appends them before the Replayer; and collects its PIDs and all of its samples.
        /// </summary>
        internal static (IDaqChannel channel, IPid[] pids, List<DaqSample<double>> samples) OpenLog(string path, params string[] transformers)
        {
            var completed = false;
            var daq = DILocator.Instance.One<IDataAcquisition>();
            IDaqChannel channel;
            if (transformers.Length == 0)
            {
                (channel, _) = LogFileOpener.CreateLogFileChannel(path, () => completed = true, daq);
            }
            else
            {
                var builder = daq.Locate(Path.GetExtension(path), OpenLogArguments.FromFile(path, OpenLogArguments.Playback.DumpWholeFile, true, () => completed = true));
                channel = transformers.Aggregate(builder, (b, name) => b.Append(name)).Append(DataAcquisition.Common.DataAcquisitionActorNames.Replayer, new object()).Build();
            }
            IPid[] pids = null;
            Exception error = null;
            channel.EnumeratePids((p, e) => { pids = p?.ToArray(); error = e; });
            Assert.Null(error);
            var samples = new List<DaqSample<double>>();
            channel.ApplyChanges(PidChangeset.Start(pids));
            channel.Start(frame => samples.AddRange(frame.Cast<DaqSample<double>>()));
            Assert.True(completed);
            return (channel, pids, samples);
        }

        [Fact]
        public void CsvLogOpensWithItsPidsAndEverySample()
        {
            var (channel, pids, samples) = OpenLog(DataFile("session.csv"));

            Assert.Equal(new[] { "Engine Speed", "Coolant Temp", "Throttle" }, pids.Take(3).Select(p => p.Name));
            Assert.Equal(new[] { "rpm", "degC", "%" }, pids.Take(3).Select(p => p.GetUnit()));
            var speed = pids[0].GetTypedMetadata<ScalarMetadata>();
            Assert.Equal((800.0, 830.0), (speed.MinimumValue, speed.MaximumValue));
            // the last values are sent once more at the end, as the provider's end point
            Assert.Equal(new[] { 800.0, 812, 830, 830, 830 }, samples.Where(s => s.Pid == pids[0]).Select(s => s.Value));
            Assert.Equal(new[] { 0.0, 3.5, 4, 4 }, samples.Where(s => s.Pid == pids[2]).Select(s => s.Value));
            var times = samples.Where(s => s.Pid == pids[0]).Select(s => s.Timestamp.TimeOfDay.TotalMilliseconds);
            Assert.Equal(new[] { 0.0, 100, 200, 1500, 1500 }, times);
            channel.Dispose();

            var empty = Assert.ThrowsAny<Exception>(() => LogFileOpener.CreateLogFileChannel(DataFile("empty.csv"), () => { }, DILocator.Instance.One<IDataAcquisition>()));
            Assert.Contains("Loading", empty.Message);
        }

        internal static (DaqBuffer buffer, LorsatixPid rpm, LorsatixPid ect) SavedSession(DateTime start)
        {
            var loader = (BasicPidLoader)DILocator.Instance.One<IPidLoaderLocator>().Locate("LorsatixDaqProvider");
            var metadata = new LorsatixMetadata { PredVersion = "2.1", Id = "TOOL-7", Vin = "1GCHK23245F123456", Year = "2015", Make = "Chevrolet", Model = "Silverado", VehiclePart = "7191", Notes = "tow test" };
            var pids = loader.LoadOrSupplementPids(new PidLoaderDetails { SetNames = new[] { "SAE" }, Metadata = metadata }, null).Cast<LorsatixPid>().ToList();
            var rpm = pids.Single(p => p.Acronym == "RPM");
            var ect = pids.Single(p => p.Acronym == "ECT");
            var buffer = new DaqBuffer(new IPid[] { rpm, ect });
            buffer.AddEntry(new DaqBuffer.Elem(rpm, start, 800));
            buffer.AddEntry(new DaqBuffer.Elem(rpm, start.AddMilliseconds(500), 1650.25));
            buffer.AddEntry(new DaqBuffer.Elem(ect, start.AddMilliseconds(250), 85));
            buffer.AddEntry(new DaqBuffer.Elem(ect, start.AddMilliseconds(750), -12));
            return (buffer, rpm, ect);
        }

        [Fact]
        public void LorsatixLogSavedByTheSerializerReadsBack()
        {
            var start = DateTime.Today.AddHours(10);
            var (buffer, rpm, _) = SavedSession(start);
            var path = TempFile(".log");
            var serializer = new LorsatixDataLogSerializer();
            Assert.True(serializer.CanSerialize(buffer));
            serializer.SetPowerCalLayoutNode(new PowerCalLogLayout { SelectedStreamingPids = new List<string> { "RPM" } });
            serializer.Serialize(buffer, path);

            var log = new LorsatixDataLogFile();
            log.Open(path);
            File.Delete(path);

            Assert.Equal(("2.1", "TOOL-7", "1GCHK23245F123456", "2015", "tow test"), (log.PredVersion, log.Id, log.Vin, log.Year, log.Notes));
            Assert.Equal(2, log.Parameters.Length);
            var speed = log.Parameters.Single(p => p.Address == 12);
            Assert.Equal((2, "ECM"), (speed.ValueSize, speed.ControllerModule.Name));
            Assert.Equal(new[] { 36000000, 36000500 }, speed.Values.Select(v => v.TimeMs));
            Assert.Equal(new[] { "0xc80", "0x19c9" }, speed.Values.Select(v => v.DataString));
            Assert.Equal(new[] { "0x7d", "0x1c" }, log.Parameters.Single(p => p.Address == 5).Values.Select(v => v.DataString));
            Assert.Throws<InvalidDataException>(() => new LorsatixDataLogFile().Open(DataFile("session.csv")));
        }

        [Fact]
        public void OpenedCsvLogExportsToCsvAndSavedAsLogOpensAgainWithItsPidsValuesAndLayout()
        {
            var (channel, pids, samples) = OpenLog(DataFile("session.csv"));
            channel.Dispose();
            var buffer = new DaqBuffer(pids);
            samples.ForEach(s => buffer.AddEntry(new DaqBuffer.Elem(s.Pid, s.Timestamp, s.Value, false, null)));
            var serializer = new LorsatixDataLogSerializer();
            Assert.True(serializer.CanSerialize(buffer));
            serializer.SetPowerCalLayoutNode(new PowerCalLogLayout { SelectedStreamingPids = new List<string> { "Coolant Temp" } });
            var path = TempFile(".log");
            serializer.Serialize(buffer, path);

            var csv = TempFile(".csv");
            new CsvSerializer().Serialize(buffer, csv);
            Assert.Equal(new[] { "Time,Engine Speed,Coolant Temp,Throttle", "Units,rpm,degC,%" }, File.ReadLines(csv).Take(2));
            File.Delete(csv);

            var (reopened, again, againSamples) = OpenLog(path);
            reopened.Dispose();
            var log = new LorsatixDataLogFile();
            log.Open(path);
            File.Delete(path);

            Assert.Equal(pids.Select(p => p.Name), again.Select(p => p.Name));
            Assert.Equal(new[] { 20.5, 20.6, 21 }, againSamples.Where(s => s.Pid.Name == "Coolant Temp").Select(s => s.Value).Distinct());
            Assert.Equal(new[] { "Coolant Temp" }, log.LogLayout.SelectedStreamingPids);
        }

        [Fact]
        public void CsvLogWithMillisecondTimesSavedAsLogOpensAgainWithItsTimes()
        {
            var csv = TempFile(".csv");
            File.WriteAllLines(csv, new[] { "Time,Engine Speed", "Units,rpm", "0,800", "100,812", "1500,830" });
            var (channel, pids, samples) = OpenLog(csv);
            channel.Dispose();
            File.Delete(csv);
            var buffer = new DaqBuffer(pids);
            samples.ForEach(s => buffer.AddEntry(new DaqBuffer.Elem(s.Pid, s.Timestamp, s.Value, false, null)));
            var path = TempFile(".log");
            new LorsatixDataLogSerializer().Serialize(buffer, path);

            var (reopened, _, againSamples) = OpenLog(path);
            reopened.Dispose();
            File.Delete(path);
            Assert.Equal(new[] { 0.0, 100, 1500 }, againSamples.Select(s => s.Timestamp.TimeOfDay.TotalMilliseconds));
        }

        [Fact]
        public void ReplayerGivesEachPidsValueAtTheScrubbedTime()
        {
            var (channel, pids, samples) = OpenLog(DataFile("session.csv"));
            var frames = new List<IDaqSample[]>();
            channel.Start(frames.Add);

            channel.SendMessage(new PlayTimeTDataMessage(samples[0].Timestamp.AddMilliseconds(150)));

            var frame = frames.Last().Cast<DaqSample<double>>().ToDictionary(s => s.Pid.ToString(), s => s.Value);
            Assert.Equal(821, frame[@"\Engine Speed"], 6);
            Assert.Equal(20.575, frame[@"\Coolant Temp"], 6);
            channel.Dispose();
        }

        [Fact]
        public void BufferExportsToCsvAndTheWriterIsPickedByExtension()
        {
            var start = DateTime.Today.AddHours(10);
            var (buffer, _, _) = SavedSession(start);
            var collection = new LogSerializerCollection();
            foreach (IDataLogSerializer serializer in new IDataLogSerializer[] { new LorsatixDataLogSerializer(), new CsvSerializer() })
            {
                collection.Serializers[serializer.Extension] = serializer;
            }
            Assert.Equal("Lorsatix Log (*.log;)|*.log;|CSV (*.csv;)|*.csv;", collection.Filters);

            var path = TempFile(".csv");
            collection.Serializers[Path.GetExtension(path)].Serialize(buffer, path);
            var lines = File.ReadAllLines(path);
            File.Delete(path);

            Assert.Equal(new[]
            {
                "Time,Engine Speed,Engine Coolant Temperature",
                "Units,rpm,degC",
                "10:00:00:000,800,85",
                "10:00:00:250,1650.25,85",
                "10:00:00:500,1650.25,-12",
                "10:00:00:750,1650.25,-12",
            }, lines);
        }
    }
}
