/*
 * Actor message carrying a device session fixed at construction, plus a flag about clearing cached
 * pid support data that stays false unless set.
 */
using DataAcquisition.Interfaces;
using Devices.Common.Interfaces.Devices;

namespace DataAcquisition.Message
{
    public class SetStreamingDeviceMessage : IDaqActorMessage
    {
        public IDaqDeviceSession DaqDeviceSession { get; }
        public bool ClearCachedPidSupportData { get; set; }

        public SetStreamingDeviceMessage(IDaqDeviceSession daqDeviceSession)
        {
            DaqDeviceSession = daqDeviceSession;
        }
    }
}
