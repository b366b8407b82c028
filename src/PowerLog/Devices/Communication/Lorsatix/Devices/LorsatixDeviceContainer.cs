/*
 * Rebuilds a device container from another container's data, observer and configurator, then
 * installs a read check on that observer which inspects the buffered bytes and answers true or
 * false.
 */
using Common;
using Devices.Common.Devices;
using Devices.Communication.PC.Devices.Serial;
using System.IO;

namespace Devices.Communication.Lorsatix.Devices
{
    public class LorsatixDeviceContainer : DeviceContainer
    {
        public LorsatixDeviceContainer(DeviceContainer device)
            : base(device.Data, device.Observer, device.Configurator)
        {
            ((SerialPortDeviceDedicatedThreadObserver)device.Observer).IsReadEvent = (TypewriterMemoryStream buf) =>
            {
                // Buffers shorter than 16 bytes return true before any byte is read.
                if (buf.Length < 16)
                    return true;

                bool completeMessage = true;
                long startingPosition = buf.Position;
                // Only the byte at the current position is tested; if it is not 19 the result
                // stays true.
                if (buf.ReadByte() == 19)
                {
                    completeMessage = false;
                    buf.Seek(-1, SeekOrigin.End);
                    completeMessage = buf.ReadByte() == 19;
                }
                // The position is restored so the check leaves the stream where the observer had
                // it. For example, 20 bytes starting with 19 and ending with 5 return false.
                buf.Seek(startingPosition, SeekOrigin.Begin);
                return completeMessage;
            };
        }
    }
}
