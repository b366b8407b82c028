/*
 * Wires a device stream to a Cerberus protocol when the attached device reports Cerberus details.
 * CerberusProtocolStarter is exported through MEF as one shared IProtocolStarter. Setup builds a
 * CerberusProtocol from collaborators made by the imported Di and attaches it to the device; for
 * any other device it returns null. CerberusProtocol then hands out CerberusSession objects, whose
 * constructor connects and throws if the device cannot be reached.
 */
using System.ComponentModel.Composition;
using Common;
using Common.Interfaces;
using System.IO;
using Devices.Common.Interfaces.Devices;
using Devices.Common.Interfaces.Protocol;
using Devices.Common.Protocol;
using Devices.Common.Transport.Enums;
using Devices.Common.Transport.Settings;
using Devices.Communication.Cerberus.Interfaces;

namespace Devices.Communication.Cerberus.Protocol
{
    [Export(typeof(IProtocolStarter))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CerberusProtocolStarter : IProtocolStarter
    {
        [Import]
        private IDI Di { get; set; }

        public IProtocol Setup(Stream stream, IDeviceObserver deviceObserver, IDeviceConfigurator deviceConfigurator)
        {
            IProtocol protocol = null;
            if (deviceObserver.Details is CerberusDeviceDetails)
            {
                // AttachToDevice is defined on the ProtocolInstance base class, hence the cast. Di
                // must have been set by MEF composition before Setup runs.
                protocol = new CerberusProtocol(Di.New<IMessageCollector>(), Di.New<ICommandStreamWriter>(), Di.New<ICommandCoordinator>(), Di.New<IProtocolSequencer>());
                ((ProtocolInstance)protocol).AttachToDevice(stream, deviceObserver, deviceConfigurator);
            }
            return protocol;
        }
    }
    #region ProtocolClasses
    class CerberusProtocol : ProtocolInstance, ICerberusProtocol
    {
        CerberusDeviceDetails ICerberusProtocol.DeviceDetails => (CerberusDeviceDetails)DeviceDetails;

        public CerberusProtocol(IMessageCollector collector, ICommandStreamWriter writer, ICommandCoordinator coordinator, IProtocolSequencer sequencer) :
            base(collector, writer, coordinator, sequencer)
        {

        }

        public IDaqDeviceSession StartSession()
        {
            // Each call opens a new connection, so two sessions from one protocol each run their
            // own socket and heartbeat thread.
            return new Toolkit.CerberusSession(this);
        }
    }
    #endregion
}
