/*
 * Actor message announcing an established device session, with a flag, false unless set after
 * construction, asking receivers to clear cached pid support data.
 */
using DataAcquisition.Interfaces;
using Devices.Common.Interfaces.Devices;

namespace DataAcquisition.Lorsatix.Message
{
    public class LorsatixCommEstablishedMessage : IDaqActorMessage
    {
        public IDaqDeviceSession LorsatixRpcSession { get; protected set; }

        public LorsatixCommEstablishedMessage(IDaqDeviceSession lorsatixRpcSession)
        {
            LorsatixRpcSession = lorsatixRpcSession;
        }

        public bool ClearCachedPidSupportData { get; set; }
    }
}
