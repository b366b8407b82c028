using System;
using System.ComponentModel.Composition;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Devices.Common.Devices;
using Devices.Common.Interfaces.Devices;
using Devices.Common.Interfaces.Protocol;

namespace Devices.Communication.Cerberus.Devices
{
    /// <summary>
    /// Looks for the Cerberus handheld where its session connects (DefaultCerberusEndPoint:DefaultCerberusPort) and, once
    /// something answers there, hands it on as a device with <see cref="CerberusDeviceDetails"/> whose location is the address.
    /// </summary>
    [Export(typeof(IDeviceManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CerberusNetworkManager : IDeviceManager, IDisposable
    {
        private const int LookIntervalMs = 2000;
        private readonly CancellationTokenSource Canceled = new CancellationTokenSource();

        public bool GetStream(Action<DeviceContainer> connectCallback, Action<IProtocol> reinstateCallback,
            Func<DeviceContainer, IProtocol> disconnectCallback, Action<IProtocol, DeviceContainer> reattachCallback)
        {
            var address = IPAddress.Parse(ConfigurationManager.AppSettings["DefaultCerberusEndPoint"]);
            var port = int.Parse(ConfigurationManager.AppSettings["DefaultCerberusPort"]);
            new Thread(() => Look(address, port, connectCallback)) { IsBackground = true }.Start();
            return true;
        }

        public bool IsFrozen(IProtocol proto)
        {
            return false;
        }

        public void PromptToConnect(DeviceClasses which)
        {
        }

        private void Look(IPAddress address, int port, Action<DeviceContainer> connected)
        {
            do
            {
                if (Answers(address, port) && !Canceled.IsCancellationRequested)
                {
                    var details = new CerberusDeviceDetails { Location = address.ToString(), PrettyName = "Cerberus " + address };
                    // the session talks to the handheld on connections of its own: the device has no stream
                    connected(new DeviceContainer(Stream.Null, new Observer { Details = details }, null));
                    return;
                }
            } while (!Canceled.Token.WaitHandle.WaitOne(LookIntervalMs));
        }

        private static bool Answers(IPAddress address, int port)
        {
            using (var client = new TcpClient(address.AddressFamily))
            {
                try
                {
                    return client.ConnectAsync(address, port).Wait(LookIntervalMs);
                }
                catch (AggregateException)
                {
                    return false;
                }
            }
        }

        public void Dispose()
        {
            Canceled.Cancel();
        }

        private class Observer : IDeviceObserver
        {
            public IDeviceDetails Details { get; set; }

            public event DataAvailableDelegate DataAvailable { add { } remove { } }

            public event DataAvailableDelegate NoActivity { add { } remove { } }
        }
    }
}
