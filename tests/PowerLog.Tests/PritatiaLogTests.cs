using DataAcquisition;
using DataAcquisition.Lorsatix.Serialization;
using DataAcquisition.Models;
using DataAcquisition.Pritatia.Log;
using DataAcquisition.Pritatia.Pid;
using Pritatia.Efi.Db;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace PowerLog.Tests
{
    public class PritatiaLogTests
    {
        [Fact]
        public void HdlLogOpensWithEachSourcesPidsAndSamplesInTimeOrder()
        {
            var (channel, pids, samples) = LogFileTests.OpenLog(LogFileTests.DataFile(Path.Combine("Pritatia", "run.hdl")));

            var logged = pids.OfType<PritatiaPid>().ToArray();
            Assert.Equal(new[] { "Engine Speed", "Coolant Temp", "Lambda" }, logged.Select(p => p.Name));
            Assert.Equal(new[] { ("1", 10u, 4001L), ("1", 11u, 4001L), ("2", 10u, 900017L) }, logged.Select(p => (p.PidSource, p.ChannelId, p.SerialNumber.Value)));
            Assert.Equal(new[] { "rpm", "degC", "lambda" }, logged.Select(p => p.Unit));
            var lambda = logged[2].GetTypedMetadata<ScalarMetadata>();
            Assert.Equal((0.98, 1.02), (Math.Round(lambda.MinimumValue, 6), Math.Round(lambda.MaximumValue, 6)));

            // a channel id that two sources share gives two PIDs, each with its own source's values
            var start = DateTime.Today;
            Assert.Equal(new[] { (0.0, 800.0), (100, 1200), (200, 1650) }, samples.Where(s => s.Pid == logged[0])
                .Select(s => ((s.Timestamp - start).TotalMilliseconds, s.Value)));
            Assert.Equal(new[] { (50.0, 0.98), (150, 1.02) }, samples.Where(s => s.Pid == logged[2])
                .Select(s => ((s.Timestamp - start).TotalMilliseconds, Math.Round(s.Value, 6))));
            var times = samples.Where(s => logged.Contains(s.Pid)).Select(s => s.Timestamp).ToList();
            Assert.Equal(times.OrderBy(t => t), times);

            // the CSV export names each PID's units
            var buffer = new DaqBuffer(logged);
            samples.Where(s => logged.Contains(s.Pid)).ToList().ForEach(s => buffer.AddEntry(new DaqBuffer.Elem(s.Pid, s.Timestamp, s.Value, false, null)));
            var csv = LogFileTests.TempFile(".csv");
            new CsvSerializer().Serialize(buffer, csv);
            Assert.Equal(new[] { "Time,Engine Speed,Coolant Temp,Lambda", "Units,rpm,degC,lambda" }, File.ReadLines(csv).Take(2));
            File.Delete(csv);
            channel.Dispose();
        }

        [Fact]
        public void DatalogIsCopiedToANewFolder()
        {
            var source = LogFileTests.DataFile(Path.Combine("Pritatia", "run.hdl"));
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var target = Path.Combine(folder, "copy.hdl");
            var log = new PritatiaDataLogFile(source);

            log.Save(target);
            log.Save(source);

            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(target));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ProductDatabaseQueriesAreFilteredByProductAndId()
        {
            var scalar = new ScalarParameterQueryStringBuilder(5, 12).QueryString;
            Assert.Contains("WHERE productId = 5 AND p.id = 12", scalar);
            Assert.Contains("WHERE productId = 5) AND p.id = 12;", scalar);
            var all = new ScalarParameterQueryStringBuilder(5).QueryString;
            Assert.DoesNotContain("%%", all);
            Assert.DoesNotContain("AND p.id", all);

            Assert.EndsWith("WHERE 1 = 1 AND p.id = 3;", new BooleanParameterQueryStringBuilder(3).QueryString);
            var booleanChannel = new BooleanChannelQueryStringBuilder(3).QueryString;
            Assert.Contains("FROM tblBooleanChannels", booleanChannel);
            Assert.EndsWith("WHERE 1 = 1 AND c.id = 3;", booleanChannel);
            var enumeration = new EnumerationParameterQueryStringBuilder(5, 12, 300).QueryString;
            Assert.Contains("params.id = 12", enumeration);
            Assert.Contains("ep.productId = 5", enumeration);
            Assert.Contains("WHERE 300 >= links.[minVersion]", enumeration);
            var channel = new ScalarChannelQueryStringBuilder(5, 40).QueryString;
            Assert.Contains("WHERE productId = 5 AND c.id = 40", channel);
            Assert.DoesNotContain("@productId", channel);
        }
    }
}
