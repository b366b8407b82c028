using System.Linq;
using System.Net;
using System.Net.Sockets;
using CerberusDevice;
using Devices.Communication.Cerberus.Adapters;
using Devices.Communication.Cerberus.Models.EAS;
using Devices.Communication.Cerberus.Toolkit;
using PowerCal.UI.Dialogs.EASDialogs;
using Xunit;

namespace PowerLog.Tests
{
    public class EasConfigurationTests
    {
        [Fact]
        public void SensorMappingIsEditedResetAndSavedToTheDevice()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var device = new Handheld(port);
            device.Start();
            var session = new CerberusSession { Port = port };
            Assert.True(session.Connect());
            try
            {
                var module = session.GetEASModules().Single();
                var viewModel = new EASConfigurationDialogViewModel(session, module, module.Pids.Single(), session.GetEASMapSets());
                Assert.Equal("EAS EGT(1001)", viewModel.PidDisplayLabel);
                Assert.Equal(("K-type", true), (viewModel.MapSet.MapSetId, viewModel.IsSensorMappingReadOnly));

                viewModel.MapSet = viewModel.CustomMapSet;
                Assert.False(viewModel.IsSensorMappingReadOnly);
                var point = viewModel.AddSensorMappingPoint(1);
                (point.Input, point.Output) = (2.5f, 600f);
                viewModel.DeleteMapPointCommand.Execute(viewModel.SensorMapping.First());
                Assert.Equal(new[] { 2.5f, 5f }, viewModel.SensorMapping.Select(p => p.Input));

                viewModel.Reset();
                Assert.Equal(("K-type", 2), (viewModel.MapSet.MapSetId, viewModel.SensorMapping.Count));

                viewModel.MapSet = viewModel.CustomMapSet;
                (viewModel.AddSensorMappingPoint(1).Input, viewModel.SensorMapping[1].Output) = (2.5f, 600f);
                viewModel.SaveChanges();

                var saved = session.GetEASModules().Single().Pids.Single();
                Assert.Equal(EASPid.CustomSensorMapId, saved.Mapset);
                Assert.Equal(new[] { 0f, 600f, 1250f }, saved.SensorMapping.Select(p => p.Output));
            }
            finally
            {
                session.Disconnect();
            }
        }

        [Fact]
        public void ASensorSentWithoutItsOptionalStringsOpensForEditing()
        {
            // the device leaves out the elements it has no value for: the description, unit, format, map set, update time
            var strings = new Devices.Communication.Cerberus.StringSet { LongName = "Exhaust Gas Temperature", ShortName = "EGT", Valid = true };
            var sensor = EASAdapter.ConvertCerberusEASPid(new Devices.Communication.Cerberus.EASPid { Strings = new Devices.Communication.Cerberus.DeviceStrings { DefaultStrings = strings, UserStrings = strings } });
            var viewModel = new EASConfigurationDialogViewModel(null, null, sensor, new EASMapSet[0]);
            Assert.Equal(("Exhaust Gas Temperature", null), (viewModel.Name, viewModel.Description));
        }
    }
}
