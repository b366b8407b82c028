/*
 * Device details whose identity match compares serial number and device ID, and whose
 * SupportedVIDPID always answers false.
 */
using Devices.Common.Interfaces.Devices;

namespace Devices.Communication.Lorsatix.Devices
{
    public class LorsatixDeviceDetails : IDeviceDetails
    {
        public string DeviceID { get; set; }
        public string Location { get; set; }
        public string PrettyName { get; set; }
        public string SerialNumber { get; set; }
        public bool IsSameDevice(IDeviceDetails other)
        {
            // A null other throws, and two records with both fields null compare equal.
            return SerialNumber == other.SerialNumber && DeviceID == other.DeviceID;
        }
        public bool SupportedVIDPID()
        {
            return false;
        }
    }
}
