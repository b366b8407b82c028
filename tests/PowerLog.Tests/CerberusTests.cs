using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using CerberusDevice;
using Common;
using DataAcquisition;
using DataAcquisition.Interfaces;
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Message;
using vehicleInterfaceClient = Devices.Communication.Cerberus.vehicleInterfaceClient;
using Devices.Common.Interfaces.Protocol;
using Devices.Communication.Cerberus.Devices;
using Devices.Communication.Cerberus.Extensions;
using Devices.Communication.Cerberus.Interfaces;
using Devices.Communication.Cerberus.Models;
using Devices.Communication.Cerberus.Models.EAS;
using Devices.Communication.Cerberus.Models.Pids;
using Devices.Communication.Cerberus.Toolkit;
using Ixravo.PowerCal.ViewModels;
using Xunit;

namespace PowerLog.Tests
{
    /// <summary>
    /// The Cerberus session against the stand-in handheld (stubs/CerberusDevice) on a free port of this machine.
    /// </summary>
    public class CerberusTests : IDisposable
    {
        private readonly int Port;
        private readonly Handheld Device;
        private readonly List<CerberusSession> Sessions = new List<CerberusSession>();

        public CerberusTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Device = new Handheld(Port);
            Device.Start();
        }

        public void Dispose()
        {
            Sessions.ForEach(s => s.Disconnect());
            Device.Dispose();
        }

        private CerberusSession Connected()
        {
            var session = new CerberusSession { Port = Port };
            Sessions.Add(session);
            Assert.True(session.Connect());
            return session;
        }

        private static bool Within(int milliseconds, Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.UtcNow < until)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        [Fact]
        public void ConnectionStaysUpOnItsHeartbeatEndsOnDisconnectAndDropsOnAnotherSequence()
        {
            var first = Connected();
            var changes = new List<string>();
            first.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            Thread.Sleep(300);
            Assert.True(first.IsConnected);
            first.Disconnect();
            Assert.False(first.IsConnected);
            Assert.Equal(new[] { nameof(CerberusSession.IsConnected) }, changes);
            Assert.True(first.HeartBeatThread.Join(5000));

            var second = Connected();
            Thread.Sleep(300);
            Assert.True(second.IsConnected);
            // another host opens a remote connection: the device now answers with that heartbeat's sequence
            var other = new vehicleInterfaceClient(new BasicHttpBinding(), new EndpointAddress($"http://127.0.0.1:{Port}/"));
            Assert.NotEqual("", other.StartRemoteConnection(Port));
            Assert.True(Within(6000, () => !second.IsConnected));
        }

        [Fact]
        public void ConnectingAgainRightAfterADisconnectEndsTheOldHeartbeatFirstAndStaysUp()
        {
            var session = Connected();
            var first = session.HeartBeatThread;
            session.Disconnect();
            Assert.True(session.Connect());
            Assert.False(first.IsAlive);
            Thread.Sleep(300);
            Assert.True(session.IsConnected);
        }

        [Fact]
        public void VehicleInfoHasVinAndEcusWithCalibrationIdsAndIsNullWithoutEcus()
        {
            var session = Connected();

            var vehicle = session.GetVehicleInfo();
            Assert.Equal(("1GC1KVEG0GF123456", "Chevrolet", "Silverado 2500HD", "2016"), (vehicle.Vin, vehicle.Make, vehicle.Model, vehicle.Year));
            var ecm = vehicle.ECU.Cast<ECUInfo>().First();
            Assert.Equal(("ECM", "CAN", 0x7E0u, "12656789"), (ecm.Acronym, ecm.Protocol, ecm.ID, ecm.TunedCalId));
            Assert.Equal("12656790", ecm.SecondaryCalIds.Single().CalId);
            Assert.Equal(new[] { "12656789", "24276543" }, vehicle.ECU.Select(e => e.TunedCalId));

            Device.KeyOn = false;
            Assert.Null(session.GetVehicleInfo());
        }

        [Fact]
        public void FullPidListConvertsToVehiclePidsAndSupportIsAskedOfTheVehicle()
        {
            var session = Connected();

            var pids = session.GetSupportedPids();
            Assert.Equal("1GC1KVEG0GF123456", pids.Vin);
            Assert.Equal(new ulong?[] { 12, 13, 5 }, pids.GetAllECUPids().Select(p => p.Address));
            var egt = pids.GetAllSensorPids().Single();
            Assert.Equal(((ulong?)1001, (ulong?)1, "EXT_SENSORS", "EAS"), (egt.SerialNumber, egt.Address, egt.SetName, pids.Sensors.Single().Group));
            Assert.Equal(4, pids.GetAllPids().Count);

            var ask = new VehiclePids
            {
                ECUs = new[] { new ECUPids { ID = 0x7E0, Acronym = "ECM", Pids = new ulong[] { 11, 3, 12 }.Select(a => new PidInfo { Id = a, SetName = "SAE" }).ToList() } },
            };
            session.CheckPidsSupport(ref ask);
            Assert.Equal(new ulong?[] { 11, 12 }, ask.GetAllECUPids().Select(p => p.Address));
        }

        [Fact]
        public void EasModulesAndMapSetsAreListedAndASensorUpdateReadsBack()
        {
            var session = Connected();

            var module = session.GetEASModules().Single();
            Assert.Equal((1001u, true), (module.Serial, module.Connected));
            var sensor = module.Pids.Single();
            Assert.Equal((EASEnumType.EAS_EGT, "K-type", "EGT"), (sensor.Type, sensor.Mapset, sensor.Strings.UserStrings.ShortName));
            var pressure = session.GetEASMapSets().Last();
            Assert.Equal(("0-100psi", EASPullupType.EASPullup1K), (pressure.MapSetId, pressure.Pullup));

            sensor.Mapset = pressure.MapSetId;
            sensor.UnitType = pressure.Unit;
            sensor.Pullup = pressure.Pullup;
            sensor.SensorMapping = pressure.SensorMapping;
            session.UpdateEASPid(sensor);

            var updated = session.GetEASModules().Single().Pids.Single();
            Assert.Equal(("0-100psi", "psi", EASPullupType.EASPullup1K), (updated.Mapset, updated.UnitType, updated.Pullup));
            Assert.Equal(new[] { 0f, 100f }, updated.SensorMapping.Select(p => p.Output));
        }

        [Fact]
        public void DefaultPidListResetsAndStatusHasDemoModeAndBattery()
        {
            var session = Connected();

            session.ResetDefaultPids();
            Assert.Equal(1, Device.DefaultPidListResets);
            Device.DemoMode = true;
            var status = session.GetStatus();
            Assert.Equal((true, 12.6f), (status.DemoMode, status.Battery.BatteryVolt));
        }

        [Fact]
        public void ConnectionViewModelReadsAndCachesSupportedPidsUnlessTheBatteryIsLow()
        {
            var cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PowerLog.Tests", "Cerberus", "1GC1KVEG0GF123456.pcal");
            Directory.CreateDirectory(Path.GetDirectoryName(cache));
            File.Delete(cache);
            var viewModel = new CerberusConnectionViewModel();
            try
            {
                // below 12 V and not in demo mode the vehicle's PIDs are not read
                Device.BatteryVolts = 11.5f;
                viewModel.CerberusConnection = new CerberusSession { Port = Port };
                Assert.True(viewModel.StartConnection());
                Assert.False(File.Exists(cache));
                viewModel.EndConnection();
                Assert.False(viewModel.IsDeviceConnected);

                Device.DemoMode = true;
                viewModel.CerberusConnection = new CerberusSession { Port = Port };
                Assert.True(viewModel.StartConnection());
                Assert.True(File.Exists(cache));
                var cached = viewModel.GetVehicleSupportedPids();
                Assert.Equal(new ulong[] { 12, 13, 5, 1 }, cached.Pids.Select(p => p.Address));
                Assert.Equal("RPM", cached.Pids.First().Identifier);

                // the database's ECM PIDs that the device's list lacks, asked of the vehicle
                var checkedPids = viewModel.CheckSupportedPidsAsync().Result.Pids.Where(p => p.SetName == "SAE").ToDictionary(p => p.Address, p => p.IsSupported);
                Assert.Equal(new Dictionary<ulong, bool> { { 3, false }, { 11, true }, { 17, true } }, checkedPids);
                viewModel.EndConnection();
                Assert.False(viewModel.IsDeviceConnected);
            }
            finally
            {
                File.Delete(cache);
            }
        }

        // The channel of the connected device, built and watched as the device session control does, streaming the PIDs named.
        private static IDaqChannel Streaming(ICerberusSession session, List<DaqSample<double>> samples, out LorsatixPid[] streamed, params string[] acronyms)
        {
            var channel = DILocator.Instance.One<IDataAcquisition>().Locate(session.DaqProviderName).Build();
            channel.SendMessage(new SetStreamingDeviceMessage(session) { ClearCachedPidSupportData = true });
            new DaqObservable(channel, autoStart: false);
            IPid[] pids = null;
            channel.EnumeratePids((p, e) => pids = p.ToArray());
            streamed = acronyms.Select(a => pids.Cast<LorsatixPid>().Single(p => p.Acronym == a)).ToArray();
            channel.ApplyChanges(PidChangeset.Start(streamed));
            channel.Start(s => { lock (samples) samples.AddRange(s.OfType<DaqSample<double>>()); });
            return channel;
        }

        [Fact]
        public void ProviderStreamsLivePidsIntoTheDaqChannelUntilDisposed()
        {
            var session = Connected();
            var samples = new List<DaqSample<double>>();
            var channel = Streaming(session, samples, out var streamed, "RPM", "ECT");
            var (rpm, ect) = (streamed[0], streamed[1]);
            Assert.True(Within(3000, () => samples.ToArray().Count(x => x.Pid == rpm) > 3));
            Assert.Equal(new uint[] { 5, 12 }, Device.StreamedPids);
            Assert.True(session.PidDataStreamingIsActive);
            channel.Dispose();
            Assert.False(session.PidDataStreamingIsActive);
            Assert.True(Within(2000, () => Device.StreamedPids.Length == 0));

            // the stand-in's n-th sample is the address plus n, resolved by the database's converters
            var values = samples.ToArray().GroupBy(x => x.Pid).ToDictionary(g => g.Key, g => g.Select(x => x.Value).ToList());
            Assert.Equal(Enumerable.Range(0, values[rpm].Count).Select(n => (12 + n) / 4.0), values[rpm]);
            Assert.Equal(Enumerable.Range(0, values[ect].Count).Select(n => 5 + n - 40.0), values[ect]);
        }

        private class ProtocolStarters
        {
            [ImportMany]
            public IEnumerable<IProtocolStarter> Starters { get; set; }
        }

        [Fact]
        public void NetworkManagerOffersTheHandheldToTheProtocolStartersAndItsSessionStreams()
        {
            // the settings that the manager and the session read, pointed at the stand-in (they are read-only at run time)
            var settings = ConfigurationManager.AppSettings;
            var (endPoint, port) = (settings["DefaultCerberusEndPoint"], settings["DefaultCerberusPort"]);
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false);
            settings["DefaultCerberusEndPoint"] = "127.0.0.1";
            settings["DefaultCerberusPort"] = Port.ToString();
            try
            {
                // each device the manager hands on goes to the protocol starters, as CommunicationDriver hands it
                var parts = new ProtocolStarters();
                DILocator.Instance.Satisfy(parts);
                var offered = new BlockingCollection<IProtocol>();
                using var manager = new CerberusNetworkManager();
                manager.GetStream(d => offered.Add(parts.Starters.Select(s => s.Setup(d.Data, d.Observer, d.Configurator)).FirstOrDefault(p => p != null)), null, null, null);
                Assert.True(offered.TryTake(out var protocol, 5000));
                var handheld = Assert.IsAssignableFrom<ICerberusProtocol>(protocol);
                Assert.Equal("127.0.0.1", handheld.DeviceDetails.Location);

                var session = (CerberusSession)handheld.StartSession();
                Sessions.Add(session);
                var samples = new List<DaqSample<double>>();
                using var channel = Streaming(session, samples, out var streamed, "RPM");
                Assert.True(Within(3000, () => samples.ToArray().Any(x => x.Pid == streamed[0])));
            }
            finally
            {
                settings["DefaultCerberusEndPoint"] = endPoint;
                settings["DefaultCerberusPort"] = port;
            }
        }
    }
}
