using System.ComponentModel.Composition;
using System.IO;
using Devices.Common.Interfaces.Devices;
using Devices.Common.Interfaces.Protocol;
using Devices.Common.Protocol;
using Devices.Communication.Lorsatix.Devices;
using Devices.Communication.Lorsatix.Interfaces;
using Devices.Communication.Lorsatix.Protocol.Message;
using Devices.Communication.Lorsatix.Toolkit;

namespace Devices.Communication.Lorsatix.Protocol
{
    /// <summary>
    /// Builds the protocol of a Lorsatix device that the serial manager has found.
    /// </summary>
    [Export(typeof(IProtocolStarter))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LorsatixProtocolStarter : IProtocolStarter
    {
        public IProtocol Setup(Stream stream, IDeviceObserver deviceObserver, IDeviceConfigurator deviceConfigurator)
        {
            LorsatixProtocol protocol = null;
            if (deviceObserver.Details is LorsatixDeviceDetails)
            {
                protocol = new LorsatixProtocol(new LorsatixXmlRpcMessageParser(), new CommandStreamWriter(), new CommandCoordinator(), new ProtocolSequencer());
                protocol.AttachToDevice(stream, deviceObserver, deviceConfigurator);
            }
            return protocol;
        }
    }

    /// <summary>
    /// The protocol of a Lorsatix device: plain mode at first, XML-RPC mode once a session has switched it.
    /// </summary>
    public class LorsatixProtocol : ProtocolInstance, ILorsatixProtocol
    {
        public LorsatixProtocol(IMessageCollector collector, ICommandStreamWriter writer, ICommandCoordinator coordinator, IProtocolSequencer sequencer)
            : base(collector, writer, coordinator, sequencer)
        {
            ModeHint = Enums.LORSATIX;
        }

        LorsatixDeviceDetails ILorsatixProtocol.DeviceDetails => (LorsatixDeviceDetails)DeviceDetails;

        public bool IsInRpcMode => ModeHint == Enums.LORSATIX_XmlRpc;

        public IDaqDeviceSession StartSession()
        {
            return new LorsatixRpcSession(this);
        }
    }
}
