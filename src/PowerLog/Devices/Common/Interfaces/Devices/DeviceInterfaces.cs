using System;
using System.Collections.Generic;
using Devices.Common.Devices;
using Devices.Common.Interfaces.Protocol;

namespace Devices.Common.Interfaces.Devices
{
    public delegate void DataAvailableDelegate();

    /// <summary>
    /// Watches a device's input: <see cref="DataAvailable"/> when bytes have come, <see cref="NoActivity"/> when none came for a while.
    /// </summary>
    public interface IDeviceObserver
    {
        IDeviceDetails Details { get; set; }

        event DataAvailableDelegate DataAvailable;

        event DataAvailableDelegate NoActivity;
    }

    public interface IDeviceConfigurator
    {
        bool IsOpen { get; }
    }

    public enum DeviceClasses
    {
        Serial,
        Network,
    }

    /// <summary>
    /// Finds devices and hands each one, as a <see cref="DeviceContainer"/>, to the callbacks.
    /// </summary>
    public interface IDeviceManager
    {
        bool GetStream(Action<DeviceContainer> connectCallback, Action<IProtocol> reinstateCallback,
            Func<DeviceContainer, IProtocol> disconnectCallback, Action<IProtocol, DeviceContainer> reattachCallback);

        bool IsFrozen(IProtocol proto);

        void PromptToConnect(DeviceClasses which);
    }

    public class CheckPidSupportProgressEventArgs : EventArgs
    {
        public CheckPidSupportProgressEventArgs(int pidsQueried, int pidsToQuery, int supportedPidsFound, double percentageComplete)
        {
            PidsQueried = pidsQueried;
            PidsToQuery = pidsToQuery;
            SupportedPidsFound = supportedPidsFound;
            PercentageComplete = percentageComplete;
        }

        public int PidsQueried { get; }

        public int PidsToQuery { get; }

        public int SupportedPidsFound { get; }

        public double PercentageComplete { get; }
    }
}

namespace Devices.Common.Interfaces
{
    public interface IVehicleInfo
    {
        string Vin { get; }
    }

    public interface IController
    {
        string Name { get; }

        string BusId { get; set; }

        IEnumerable<ICalibration> Calibrations { get; }
    }

    public interface ICalibration
    {
        string Id { get; }

        string Name { get; }
    }
}

namespace Devices.Common.Interfaces.Protocol
{
    /// <summary>
    /// One live PID sample from a device stream.
    /// </summary>
    public interface IDataMessage
    {
        bool IsPidDataMessage { get; }

        uint? StreamId { get; }

        int PidIndex { get; }

        long SignedValue { get; }

        ulong UnsignedValue { get; }

        /// <summary>
        /// Milliseconds since the stream's previous sample.
        /// </summary>
        uint TimeOffsetMs { get; }
    }
}
