using DataLogging.Common;
using DataLogging.Common.Helpers;
using PowerCal.IO;
using PowerCal.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;

namespace PowerLog.Tests
{
    public class LayoutFileTests
    {
        private static PowerCalLogLayout SampleLayout()
        {
            var chart = new StripChartData
            {
                Name = "Chart1",
                Serieses = new[]
                {
                    new StripChartSeriesData
                    {
                        Pid = new LorsatixPidData { Name = "RPM", Address = 12, SetName = "SAE", Serial = 5 },
                        YAxis = new StripChartAxisData { Min = 0, Max = 8000 }
                    }
                }
            };
            var gauges = new GaugeZoneData();
            gauges.GaugeZoneGroups.Add(new GaugeZoneGroupData { Pids = { new PritatiaPidData { Name = "AFR", ChannelId = 3, Serial = 12345 } } });
            var tab = new StripChartTabData { Name = "Tab1", Header = "Main", IsActive = true };
            tab.ObjectCollection.Add(chart);
            tab.ObjectCollection.Add(gauges);
            return new PowerCalLogLayout { SelectedStreamingPids = new List<string> { "RPM", "ECT" }, Tabs = { tab } };
        }

        [Fact]
        public void LoggingLayoutFileKeepsItsVehiclesAndLayout()
        {
            var vehicles = new VehicleGenerationMetaData(DateTimeOffset.Now, DateTimeOffset.Now, null);
            vehicles.AddSupportedVehicle(new VehicleGeneration(2011, 2016, "GM", "Sierra", "LML", new[] { "ECM" }));
            var text = LoggingLayoutMetaDataPayload.Serialize(new LoggingLayoutMetaDataPayload(vehicles, SampleLayout()));

            var read = LoggingLayoutMetaDataPayload.Deserialize(text);

            Assert.Equal(vehicles, read.MetaData);
            var vehicle = Assert.Single(read.MetaData.Vehicles);
            Assert.Equal(("GM", "Sierra", "LML", 2016m), (vehicle.Make, vehicle.Model, vehicle.Engine, vehicle.MaxYear.Value));
            Assert.Equal(new[] { "ECM" }, vehicle.Controllers);
            var chart = (StripChartData)((StripChartTabData)read.Payload.Tabs.Single()).ObjectCollection[0];
            Assert.Equal(12, ((LorsatixPidData)chart.Serieses[0].Pid).Address);
            Assert.Null(LoggingLayoutMetaDataPayload.Deserialize("{\"MetaData\": null}"));
        }

        [Fact]
        public void ScreenLayoutRoundTripsAsXml()
        {
            var serializer = new XmlSerializer(typeof(PowerCalLogLayout));
            var writer = new StringWriter();
            serializer.Serialize(writer, SampleLayout());

            var read = (PowerCalLogLayout)serializer.Deserialize(new StringReader(writer.ToString()));

            Assert.Contains("<pcal_log_layout", writer.ToString());
            Assert.Equal(new[] { "RPM", "ECT" }, read.SelectedStreamingPids);
            var tab = (StripChartTabData)read.Tabs.Single();
            var pid = (LorsatixPidData)((StripChartData)tab.ObjectCollection[0]).Serieses[0].Pid;
            Assert.Equal(("RPM", 12L, "SAE", 5L), (pid.Name, pid.Address, pid.SetName, pid.Serial.Value));
            var gauge = (PritatiaPidData)((GaugeZoneGroupData)((GaugeZoneData)tab.ObjectCollection[1]).GaugeZoneGroups[0]).Pids[0];
            Assert.Equal(12345, gauge.Serial);
        }

        [Fact]
        public void SupportedPidsCacheRoundTripsAndAMissingFileReadsAsNull()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pcal");
            var pids = new SupportedPids
            {
                DatabaseVersion = "REV_1",
                Pids = new[] { new SupportedPid { Address = 12, Identifier = "1A2B", Module = "ECM", SetName = "SAE", PidType = "PID", IsSupported = true } }
            };

            SupportedPidsSerializer.SerializeToFile(path, pids);
            var read = SupportedPidsSerializer.DeSerializeFromFile(path);
            File.Delete(path);

            Assert.Equal("REV_1", read.DatabaseVersion);
            var pid = Assert.Single(read.Pids);
            Assert.Equal((12UL, "1A2B", "SAE", true), (pid.Address, pid.Identifier, pid.SetName, pid.IsSupported));
            Assert.Null(SupportedPidsSerializer.DeSerializeFromFile(path));
        }
    }
}
