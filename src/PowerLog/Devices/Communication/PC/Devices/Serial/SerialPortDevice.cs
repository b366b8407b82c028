using System;
using System.IO;
using System.IO.Ports;
using Common;
using Common.Interfaces;
using Devices.Common.Devices;
using Devices.Common.Interfaces.Devices;

namespace Devices.Communication.PC.Devices.Serial
{
    /// <summary>
    /// A serial-port device as a stream: writes go to the port; reads take what the observer has put in the receive buffer.
    /// </summary>
    public class SerialPortDevice : Stream
    {
        private readonly SerialPort Port;
        private readonly TypewriterMemoryStream ReceiveBuffer;
        private readonly SerialPortDeviceDedicatedThreadObserver Observer;

        private SerialPortDevice(SerialPort port, TypewriterMemoryStream receiveBuffer, SerialPortDeviceDedicatedThreadObserver observer)
        {
            Port = port;
            ReceiveBuffer = receiveBuffer;
            Observer = observer;
        }

        /// <param name="bufferSize">The size of the receive buffer.</param>
        /// <param name="startObserver">Whether the observer starts reading the port now.</param>
        /// <param name="configurator">The device's configurator; null for the port's own.</param>
        public static DeviceContainer Create(SerialPort port, int bufferSize, bool startObserver, IDeviceConfigurator configurator, ILog logger, IDeviceDetails details)
        {
            var receiveBuffer = new TypewriterMemoryStream(bufferSize);
            var observer = new SerialPortDeviceDedicatedThreadObserver(port, receiveBuffer, logger) { Details = details };
            if (startObserver)
            {
                observer.Open(logger);
            }
            return new DeviceContainer(new SerialPortDevice(port, receiveBuffer, observer), observer, configurator ?? new SerialPortDeviceConfigurator(port));
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => throw new NotSupportedException();

        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return ReceiveBuffer.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            Port.Write(buffer, offset, count);
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Observer.Dispose();
                if (Port.IsOpen)
                {
                    Port.Close();
                }
            }
            base.Dispose(disposing);
        }
    }

    public class SerialPortDeviceDetails : IDeviceDetails
    {
        public string SerialNumber { get; set; }
        public string DeviceID { get; set; }
        public string Location { get; set; }
        public string PrettyName { get; set; }

        public bool IsSameDevice(IDeviceDetails other)
        {
            return SerialNumber == other.SerialNumber && DeviceID == other.DeviceID;
        }

        public bool SupportedVIDPID()
        {
            return false;
        }
    }

    /// <summary>
    /// A serial port's configurator: the device is there while its port is open.
    /// </summary>
    public class SerialPortDeviceConfigurator : IDeviceConfigurator
    {
        private readonly SerialPort Port;

        public SerialPortDeviceConfigurator(SerialPort port)
        {
            Port = port;
        }

        public bool IsOpen => Port.IsOpen;
    }
}
