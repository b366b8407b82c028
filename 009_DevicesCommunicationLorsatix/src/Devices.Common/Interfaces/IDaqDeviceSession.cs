namespace Devices.Common.Interfaces.Devices
{
    /// <summary>
    /// A session with a vehicle device that streams PIDs through the DAQ provider named <see cref="DaqProviderName"/>.
    /// </summary>
    public interface IDaqDeviceSession
    {
        string Id { get; }

        string Vin { get; }

        string DaqProviderName { get; }
    }
}
