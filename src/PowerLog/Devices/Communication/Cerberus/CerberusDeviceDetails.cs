using Devices.Common.Interfaces.Devices;

namespace Devices.Communication.Cerberus
{
    /// <summary>
    /// What identifies a Cerberus handheld on the network: its address (<see cref="Location"/>) and serial number.
    /// </summary>
    public class CerberusDeviceDetails : IDeviceDetails
    {
        public string SerialNumber { get; set; }

        public string DeviceID { get; set; }

        public string Location { get; set; }

        public string PrettyName { get; set; }

        public bool IsSameDevice(IDeviceDetails other)
        {
            return other is CerberusDeviceDetails && Location == other.Location && SerialNumber == other.SerialNumber;
        }

        public bool SupportedVIDPID()
        {
            return false;
        }
    }
}
