using Common;
using Devices.Communication.Lorsatix.Devices;
using Devices.Communication.Lorsatix.Interfaces;
using Devices.Communication.Lorsatix.Protocol;
using Devices.Communication.Lorsatix.Toolkit;
using Devices.Communication.PC.Devices.Serial;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace PowerLog.Tests
{
    /// <summary>
    /// A serial pty pair made with socat; the Lorsatix device stand-in on one end (unless none is asked for), the test on the other.
    /// </summary>
    internal sealed class LorsatixStandIn : IDisposable
    {
        private readonly string Folder = Path.Combine(Path.GetTempPath(), "lorsatix-" + Guid.NewGuid().ToString("N"));
        private readonly Process Socat;
        private readonly Process Device;
        private LorsatixDeviceContainer Container;

        public LorsatixStandIn(bool startDevice = true, bool refuseBaud = false)
        {
            Directory.CreateDirectory(Folder);
            Socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={HostPort} pty,raw,echo=0,link={DevicePort}") { RedirectStandardError = true });
            for (int i = 0; i < 100 && !(File.Exists(HostPort) && File.Exists(DevicePort)); i++)
            {
                Thread.Sleep(50);
            }
            if (startDevice)
            {
                var dll = Path.Combine(AppContext.BaseDirectory, "LorsatixDevice.dll");
                Device = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {DevicePort}" + (refuseBaud ? " --refuse-baud" : "")) { RedirectStandardOutput = true });
                Device.StandardOutput.ReadLine();
            }
        }

        public string HostPort => Path.Combine(Folder, "host");

        public string DevicePort => Path.Combine(Folder, "dev");

        /// <summary>
        /// The device as the serial manager hands it on after its check, and the session its protocol opens.
        /// </summary>
        public LorsatixRpcSession OpenSession(out ILorsatixProtocol protocol)
        {
            var port = new SerialPort(HostPort, (int)VALTANIASerialManager.BaudRates.B_115200);
            port.Open();
            var container = Container = new LorsatixDeviceContainer(SerialPortDevice.Create(port, 65536, true, null, new SerilogLog(), new LorsatixDeviceDetails { PrettyName = "LorsatixDevice 1" }));
            protocol = (ILorsatixProtocol)new LorsatixProtocolStarter().Setup(container.Data, container.Observer, container.Configurator);
            return (LorsatixRpcSession)protocol.StartSession();
        }

        public void Dispose()
        {
            Container?.Data.Dispose();
            foreach (var process in new[] { Device, Socat })
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            Directory.Delete(Folder, true);
        }
    }
}
