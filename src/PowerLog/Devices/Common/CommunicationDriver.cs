using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Common.Interfaces;
using Devices.Common.Devices;
using Devices.Common.Interfaces.Devices;
using Devices.Common.Interfaces.Protocol;

namespace Devices.Common
{
    /// <summary>
    /// Starts the device managers that the program holds and hands each device they find to the protocol starters: the
    /// protocol that fits is opened, and closed (and disposed) when its device goes. The device session control calls it.
    /// </summary>
    public static class CommunicationDriver
    {
        private class Parts
        {
            [ImportMany]
            public IEnumerable<IDeviceManager> Managers { get; set; }

            [ImportMany]
            public IEnumerable<IProtocolStarter> Starters { get; set; }
        }

        private static Parts _parts;
        private static readonly Dictionary<DeviceContainer, IProtocol> Protocols = new Dictionary<DeviceContainer, IProtocol>();

        public static void Init(Action<IProtocol> open, Action<IProtocol> close, Action<IProtocol> reattach, IDI di)
        {
            Shutdown();
            var parts = new Parts();
            di.Satisfy(parts);
            _parts = parts;
            foreach (var manager in parts.Managers)
            {
                manager.GetStream(
                    container =>
                    {
                        var protocol = parts.Starters.Select(s => s.Setup(container.Data, container.Observer, container.Configurator)).FirstOrDefault(p => p != null);
                        if (protocol != null)
                        {
                            lock (Protocols) Protocols[container] = protocol;
                            open(protocol);
                        }
                    },
                    open,
                    container =>
                    {
                        IProtocol protocol;
                        lock (Protocols)
                        {
                            if (!Protocols.Remove(container, out protocol)) return null;
                        }
                        close(protocol);
                        protocol.Dispose();
                        return protocol;
                    },
                    (protocol, container) =>
                    {
                        lock (Protocols) Protocols[container] = protocol;
                        reattach?.Invoke(protocol);
                    });
            }
        }

        public static void Shutdown()
        {
            foreach (var manager in _parts?.Managers.OfType<IDisposable>() ?? Enumerable.Empty<IDisposable>())
            {
                manager.Dispose();
            }
            _parts = null;
            lock (Protocols)
            {
                foreach (var protocol in Protocols.Values) protocol.Dispose();
                Protocols.Clear();
            }
        }
    }
}
