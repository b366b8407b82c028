using Common;
using DataAcquisition;
using DataAcquisition.Interfaces;
using DataAcquisition.Lorsatix;
using DataAcquisition.Lorsatix.Message;
using DataAcquisition.Lorsatix.Pid.Loader;
using DataAcquisition.Message;
using DataAcquisition.Lorsatix.Pid;
using Devices.Common.Interfaces.Devices;
using Devices.Communication.Lorsatix.Devices;
using Devices.Communication.Lorsatix.Interfaces;
using Devices.Communication.Lorsatix.Protocol;
using Devices.Communication.Lorsatix.Protocol.Command;
using Devices.Communication.Lorsatix.Protocol.Message;
using Devices.Communication.Lorsatix.Toolkit;
using Devices.Communication.PC.Devices.Serial;
using DevicesComm.Lorsatix;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace PowerLog.Tests
{
    public class LorsatixDeviceTests
    {
        [Fact]
        public void FrameWrittenByTheCommandIsReadBackByTheParserAndABadCrcIsRefused()
        {
            var xml = Encoding.UTF8.GetBytes("<pred_rpc seq=\"77\"><pred_rpc_query query=\"file_import\" file=\"/a\" pub=\"1\" /></pred_rpc>");
            var content = xml.Concat(new byte[] { 0, 0x13, 0x34 }).Concat(Enumerable.Repeat((byte)0x13, 300)).ToArray();
            var command = new LorsatixXmlRpcCommand(new BinaryReader(new MemoryStream(content)), 77, 5) { HaltFlag = true };
            var buffer = new byte[command.PacketSize];
            var frame = buffer.Take(command.WriteToBuffer(buffer, 0)).ToArray();

            var message = (LorsatixXmlRpcMessage)new LorsatixXmlRpcMessageParser().Collect(frame, Enums.LORSATIX_XmlRpc).Single();
            Assert.Equal((77u, 5u), (message.StreamId.Value, message.SequenceId.Value));
            Assert.Equal(content, message.RawContent.Skip(message.ContentStart).Take(message.ContentLength));
            Assert.Equal(LorsatixXmlRpcCommand.PSLIP_FLAG_LZF | LorsatixXmlRpcCommand.PSLIP_FLAG_HALT, message.Flags);
            Assert.Equal(Encoding.UTF8.GetString(xml), message.Payload);
            Assert.True(frame.Length < content.Length);

            frame[frame.Length - 2] ^= 0x01;
            Assert.Empty(new LorsatixXmlRpcMessageParser().Collect(frame, Enums.LORSATIX_XmlRpc));

            command.SetPayload(new BinaryReader(new MemoryStream(xml)));
            frame = buffer.Take(command.WriteToBuffer(buffer, 0)).ToArray();
            message = (LorsatixXmlRpcMessage)new LorsatixXmlRpcMessageParser().Collect(frame, Enums.LORSATIX_XmlRpc).Single();
            Assert.Equal((0u, Encoding.UTF8.GetString(xml)), (message.StreamId.Value, message.Payload));
        }

        [Fact]
        public void SerialObserverRaisesDataAvailableForWholeFramesAndNoActivityWhenQuiet()
        {
            using var pair = new LorsatixStandIn(startDevice: false);
            using var port = new SerialPort(pair.DevicePort, 115200);
            using var other = new SerialPort(pair.HostPort, 115200);
            port.Open();
            other.Open();
            var container = new LorsatixDeviceContainer(SerialPortDevice.Create(port, 65536, true, null, new SerilogLog(), new LorsatixDeviceDetails()));
            var data = new AutoResetEvent(false);
            var quiet = new AutoResetEvent(false);
            container.Observer.DataAvailable += () => data.Set();
            container.Observer.NoActivity += () => quiet.Set();

            var frame = new byte[] { 0x13 }.Concat(Enumerable.Range(1, 20).Select(i => (byte)i)).ToArray();
            other.Write(frame, 0, frame.Length);
            Assert.False(data.WaitOne(500));
            other.Write(new byte[] { 0x13 }, 0, 1);
            Assert.True(data.WaitOne(2000));
            var read = new byte[64];
            Assert.Equal(frame.Length + 1, container.Data.Read(read, 0, read.Length));

            quiet.Reset();
            Assert.True(quiet.WaitOne(3000));
            ((ISerialObserver)container.Observer).Close();
        }

        [Fact]
        public void BaudCheckAcceptsTheDeviceAndRefusesOneThatAnswersWrong()
        {
            foreach (var refuse in new[] { false, true })
            {
                using var device = new LorsatixStandIn(refuseBaud: refuse);
                var modem = new XModem(device.HostPort, (int)VALTANIASerialManager.BaudRates.B_115200, new SerilogLog());
                Assert.True(modem.ComOpen());
                Assert.Equal(!refuse, modem.PredatorCheck());
                modem.ComClose();
            }
        }

        [Fact]
        public void SessionReadsToolVehicleAndStatusAndLeavesRpcModeOnDispose()
        {
            using var device = new LorsatixStandIn();
            var session = device.OpenSession(out var protocol);
            Assert.True(protocol.IsInRpcMode);

            Assert.Equal(("7143", "LSX0001", false), (session.ToolInfo.Part, session.Id, session.ToolInfo.IsMarried));
            Assert.Equal("1GC1KVEG0GF123456", session.Vin);
            var vehicle = session.CachedVehicleInfo;
            Assert.True(vehicle.KeyOn);
            Assert.Equal(2, vehicle.EcuCount);
            Assert.Equal(new[] { "ECM:12654321", "TCM:24256789" }, vehicle.Controllers.Select(c => c.Name + ":" + c.Calibrations.Single().Id));
            Assert.True(session.GetStatus().Result);

            session.Dispose();
            Assert.False(protocol.IsInRpcMode);
            Assert.True(protocol.BaudCheck().Result);
        }

        [Fact]
        public void SessionListsChecksReadsWritesAndDeletesDeviceFiles()
        {
            using var device = new LorsatixStandIn();
            using var session = device.OpenSession(out _);

            var list = System.Xml.Linq.XDocument.Parse(session.GetFileList("/logs", "*.log").Result);
            Assert.Equal(new[] { "run1.log", "run2.log" }, list.Descendants("file").Select(f => f.Attribute("name").Value));

            var bytes = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7 % 251)).ToArray();
            var progress = new List<int>();
            Assert.True(session.WriteFile("/logs/new.bin", bytes, progress.Add).Result);
            Assert.Contains(2 * LorsatixXmlRpcCommand.SEQUENCE_SIZE, progress);
            Assert.Equal(~CRCStream.CRC32(bytes, 0, bytes.Length, uint.MaxValue), session.GetCrc("/logs/new.bin").Result);
            Assert.Equal(bytes, session.ReadFile("/logs/new.bin").Result);

            Assert.True(session.DeleteFileExt("/logs/new.bin").Result.Success);
            Assert.False(session.ReadFileExt("/logs/new.bin").Result.Success);
            Assert.Contains("FileNotFound", Assert.ThrowsAny<Exception>(() => session.GetCrc("/logs/new.bin").GetAwaiter().GetResult()).Message);
        }

        [Fact]
        public void SessionAsksPidSupportInBatchesWithProgress()
        {
            using var device = new LorsatixStandIn();
            using var session = device.OpenSession(out _);
            var progress = new List<CheckPidSupportProgressEventArgs>();
            session.CheckPidSupportProgress += (_, e) => progress.Add(e);

            var supported = session.CheckPidSupport(Enumerable.Range(1, 200).Select(i => (uint)i).Append(0x10002u)).Result;

            Assert.Equal(Enumerable.Range(1, 100).Select(i => (uint)(2 * i)), supported.OrderBy(a => a));
            Assert.Equal(new[] { 90, 180, 200 }, progress.Select(p => p.PidsQueried));
            Assert.Equal(100, progress.Last().PercentageComplete);
        }

        [Fact]
        public void SessionSendsABusPacketAndStartsACanDiagnosticSession()
        {
            using var device = new LorsatixStandIn();
            using var session = device.OpenSession(out _);

            var written = session.BusWritePacket("packet", "2204").Result;
            Assert.True(written.Success);
            Assert.Equal("6204", written.XDoc.Descendants("bus_write_packet").Single().Attribute("response").Value);
            Assert.Equal("5092", session.StartCanDiagnosticSession().Result.XDoc.Descendants("bus_write_packet").Single().Attribute("response").Value);
        }

        // Streams the PIDs until each has a few values; the values of each PID.
        private static Dictionary<IPid, List<double>> Stream(IDaqChannel channel, LorsatixRpcSession session, params IPid[] pids)
        {
            var samples = new List<DaqSample<double>>();
            channel.ApplyChanges(PidChangeset.Start(pids));
            channel.Start(s => { lock (samples) samples.AddRange(s.OfType<DaqSample<double>>()); });
            for (int i = 0; i < 100 && !pids.All(p => samples.ToArray().Count(x => x.Pid == p) > 3); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(session.PidDataStreamingIsActive);
            channel.Dispose();
            Assert.False(session.PidDataStreamingIsActive);
            return pids.ToDictionary(p => p, p => samples.ToArray().Where(x => x.Pid == p).Select(x => x.Value).ToList());
        }

        [Fact]
        public void ProviderStreamsLivePidsIntoTheDaqChannelUntilStopped()
        {
            using var device = new LorsatixStandIn();
            using var session = device.OpenSession(out _);
            var daq = DILocator.Instance.One<IDataAcquisition>();
            var channel = StreamingSessionOpener.CreateLorsatixStreamingDaqChannel(daq, session, StreamingSessionOpener.GetSetNamesForConnectedVehicle(session), true);

            IPid[] pids = null;
            channel.EnumeratePids((p, e) => pids = p.ToArray());
            var streamed = pids.OfType<LorsatixScalarPid>().ToArray();
            Assert.Equal(2, streamed.Length);
            Assert.All(streamed, p => Assert.Equal(0, p.ParamAddr.Value % 2));

            foreach (var values in Stream(channel, session, streamed))
            {
                Assert.True(values.Value.Distinct().Count() > 1, values.Key.Name);
            }
        }

        [Fact]
        public void BitfieldTransformerAppendedToTheLorsatixChannelSplitsTheStreamedFlags()
        {
            using var device = new LorsatixStandIn();
            using var session = device.OpenSession(out _);
            var daq = DILocator.Instance.One<IDataAcquisition>();
            var channel = daq.Locate(DataAcquisition.Common.DataAcquisitionActorNames.LorsatixProvider).Append(DataAcquisitionActorNames.Bitfield).Build();
            channel.SendMessage(new LorsatixCommEstablishedMessage(session));
            channel.SendMessage(new PidLoaderDetailsMessage { PidLoaderDetails = new PidLoaderDetails { SetNames = StreamingSessionOpener.GetSetNamesForConnectedVehicle(session) } });

            IPid[] pids = null;
            channel.EnumeratePids((p, e) => pids = p.ToArray());
            var mil = pids.Single(p => p.Name.StartsWith("Malfunction Indicator Lamp"));
            var cell = pids.Single(p => p.Name == "Fuel Trim Cell");
            Assert.Equal(DataAcquisitionActorNames.Bitfield, mil.ProviderName);

            var values = Stream(channel, session, mil, cell);
            Assert.Equal(new[] { 0.0, 1 }, values[mil].Distinct().OrderBy(v => v));
            Assert.All(values[cell], v => Assert.InRange(v, 0, 15));
        }
    }
}
