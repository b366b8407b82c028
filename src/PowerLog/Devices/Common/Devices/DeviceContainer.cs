using System.IO;
using Devices.Common.Interfaces.Devices;

namespace Devices.Common.Devices
{
    /// <summary>
    /// A connected device: its data stream, the observer of its input and its configurator.
    /// </summary>
    public class DeviceContainer
    {
        public DeviceContainer(Stream data, IDeviceObserver observer, IDeviceConfigurator configurator)
        {
            Data = data;
            Observer = observer;
            Configurator = configurator;
        }

        public Stream Data { get; }

        public IDeviceObserver Observer { get; }

        public IDeviceConfigurator Configurator { get; }
    }
}
