using Common;
using DataAcquisition;
using DataAcquisition.Common.Message;
using DataAcquisition.Common;
using DataAcquisition.Controls.MockStreaming;
using DataAcquisition.Interfaces;
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Message;
using DataAcquisition.Models;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace PowerLog.Tests
{
    public class MockDeviceTests
    {
        /// <summary>
        /// The mock device of the device session control: it replays the demo log that ships with the program
        /// (read from the current folder, as the session control creates it) through the mock DAQ provider's channel.
        /// </summary>
        [Fact]
        public void MockSessionStreamsTheDemoLogsPidsIntoAChannel()
        {
            var daq = DILocator.Instance.One<IDataAcquisition>();
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var demoLog = Path.Combine(folder, @"logs\demo_run4_17ChargerScatpack.log");
            Directory.CreateDirectory(Path.GetDirectoryName(demoLog));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "logs", "demo_run4_17ChargerScatpack.log"), demoLog);
            var previousFolder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            MockLorsatixProtocol device;
            try
            {
                device = new MockLorsatixProtocol(daq);
            }
            finally
            {
                Environment.CurrentDirectory = previousFolder;
                Directory.Delete(folder, true);
            }
            Assert.Equal(new[] { "ECT", "RPM", "VSS" }, device.Pids.Select(p => p.Acronym).OrderBy(a => a));

            using var session = device.StartSession();
            Assert.Equal("1ABCD23E4FG567890", session.Vin);
            Assert.True(session.ProtocolInstanceMatches(device));
            var channel = daq.Locate(session.DaqProviderName).Build();
            channel.SendMessage(new SetStreamingDeviceMessage(session));
            IPid[] pids = null;
            channel.EnumeratePids((p, e) => pids = p.ToArray());
            Assert.Equal(new[] { "ECT", "RPM", "VSS" }, pids.Cast<LorsatixPid>().Select(p => p.Acronym).OrderBy(a => a));

            var samples = new ConcurrentQueue<DaqSample<double>>();
            channel.ApplyChanges(PidChangeset.Start(pids));
            channel.Start(frame => { foreach (var s in frame.OfType<DaqSample<double>>()) samples.Enqueue(s); });
            SpinWait.SpinUntil(() => samples.Select(s => s.Pid).Distinct().Count() == 3, TimeSpan.FromSeconds(10));
            channel.ApplyChanges(PidChangeset.StopAll);
            Assert.False(session.PidDataStreamingIsActive);

            Assert.Equal(3, samples.Select(s => s.Pid).Distinct().Count());
            // the logged values: RPM 800 to 5800, ECT 88 to 90, VSS 0 to 80; the replay stays within each PID's range
            Assert.All(samples.Where(s => ((LorsatixPid)s.Pid).Acronym == "RPM"), s => Assert.InRange(s.Value, 799, 5801));
            Assert.All(samples.Where(s => ((LorsatixPid)s.Pid).Acronym == "ECT"), s => Assert.InRange(s.Value, 80, 100));
            channel.Dispose();
        }
    }
}
