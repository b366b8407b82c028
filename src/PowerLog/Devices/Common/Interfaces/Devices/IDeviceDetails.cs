namespace Devices.Common.Interfaces.Devices
{
    /// <summary>
    /// What identifies a connected device.
    /// </summary>
    public interface IDeviceDetails
    {
        string SerialNumber { get; set; }

        string DeviceID { get; set; }

        string Location { get; set; }

        string PrettyName { get; set; }

        bool IsSameDevice(IDeviceDetails other);

        bool SupportedVIDPID();
    }
}
