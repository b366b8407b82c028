/*
 * Extends the generic DAQ device protocol contract with read-only Cerberus device details.
 */
using Devices.Common.Interfaces.Protocol;

namespace Devices.Communication.Cerberus.Interfaces
{
    public interface ICerberusProtocol : IDaqDeviceProtocol
    {
        CerberusDeviceDetails DeviceDetails { get; }
    }
}
