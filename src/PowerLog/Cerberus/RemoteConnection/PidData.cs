using Devices.Common.Interfaces.Protocol;

namespace Cerberus.RemoteConnection
{
    /// <summary>
    /// A streamed PID sample of RemoteConnection.proto, as the DAQ provider reads it.
    /// </summary>
    public sealed partial class PidData : IDataMessage
    {
        public bool IsPidDataMessage => true;

        public uint? StreamId => null;

        public ulong UnsignedValue => (ulong)SignedValue;
    }
}
