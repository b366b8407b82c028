using System;

namespace Devices.Common.Interfaces.Devices
{
    /// <summary>
    /// A session with a vehicle device that streams PIDs through the DAQ provider named <see cref="DaqProviderName"/>.
    /// </summary>
    public interface IDaqDeviceSession : IDisposable
    {
        string Id { get; }

        string Vin { get; }

        string DaqProviderName { get; }

        bool PidDataStreamingIsActive { get; }

        int MaxStreamingPidCount { get; }

        event EventHandler<CheckPidSupportProgressEventArgs> CheckPidSupportProgress;

        bool ProtocolInstanceMatches(Protocol.IDaqDeviceProtocol protocol);

        void StopStreamingPidData();
    }
}
