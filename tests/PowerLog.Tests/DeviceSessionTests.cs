using Common;
using DataAcquisition;
using DataAcquisition.Interfaces;
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Message;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace PowerLog.Tests
{
    // The device session control's channel, built as DaqDeviceSessionControlViewModel builds it (its WPF rest can't run here).
    public class DeviceSessionTests
    {
        [Fact]
        public void LorsatixProviderTakesTheSessionAsTheDeviceSessionControlHandsItOnAndStreamsEachSampleOnce()
        {
            using var device = new LorsatixStandIn();
            using var session = device.OpenSession(out _);
            var daq = DILocator.Instance.One<IDataAcquisition>();
            var channel = daq.Locate(session.DaqProviderName).Build();
            channel.SendMessage(new SetStreamingDeviceMessage(session));
            new DaqObservable(channel, autoStart: false); // the control's watch starts the channel

            IPid[] pids = null;
            channel.EnumeratePids((p, e) => pids = p.ToArray());
            var streamed = pids.OfType<LorsatixScalarPid>().ToArray();
            Assert.NotEmpty(streamed);

            var samples = new List<DaqSample<double>>();
            channel.ApplyChanges(PidChangeset.Start(streamed));
            channel.Start(s => { lock (samples) samples.AddRange(s.OfType<DaqSample<double>>()); });
            for (int i = 0; i < 100 && samples.ToArray().Length < 5; i++)
            {
                Thread.Sleep(50);
            }
            channel.Stop();
            channel.ApplyChanges(PidChangeset.StopAll);
            Assert.Contains(samples.ToArray(), s => streamed.Contains(s.Pid));
            Assert.All(samples.ToArray().GroupBy(s => (s.Pid, s.Timestamp)), g => Assert.Single(g));

            // A disconnect hands on no session.
            channel.SendMessage(new SetStreamingDeviceMessage(null));
        }
    }
}
