/*
 * Observer contract that adds explicit opening, with a logger, and closing.
 */
using Common.Interfaces;
using Devices.Common.Interfaces.Devices;

namespace Devices.Communication.PC.Devices.Serial
{
    public interface ISerialObserver : IDeviceObserver
    {
        void Open(ILog logger);
        void Close();
    }
}
