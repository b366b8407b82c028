namespace Devices.Common.Interfaces.Devices
{
    /// <summary>
    /// What identifies a connected device.
    /// </summary>
    public interface IDeviceDetails
    {
        string SerialNumber { get; set; }

        string DeviceID { get; set; }
    }
}
