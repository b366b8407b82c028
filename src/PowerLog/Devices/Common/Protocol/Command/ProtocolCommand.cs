namespace Devices.Common.Protocol.Command
{
    /// <summary>
    /// A command for a device, written to the wire by <see cref="WriteToBuffer"/>.
    /// </summary>
    public abstract class ProtocolCommand
    {
        /// <summary>
        /// The largest number of bytes <see cref="WriteToBuffer"/> may write.
        /// </summary>
        public abstract int PacketSize { get; }

        /// <returns>The number of bytes written.</returns>
        public abstract int WriteToBuffer(byte[] buffer, ushort MessageIndex);

        protected virtual string VirtualToString()
        {
            return GetType().Name;
        }

        public override string ToString()
        {
            return VirtualToString();
        }
    }

    /// <summary>
    /// Sends nothing: an exchange that only waits for a message.
    /// </summary>
    public class NopCommand : ProtocolCommand
    {
        public override int PacketSize => 0;

        public override int WriteToBuffer(byte[] buffer, ushort MessageIndex)
        {
            return 0;
        }
    }
}

namespace Devices.Common.Protocol.Message
{
    /// <summary>
    /// A message read from a device; its content is RawContent[ContentStart .. ContentStart + ContentLength).
    /// </summary>
    public class ProtocolMessage
    {
        public byte[] RawContent { get; set; } = new byte[0];

        public int ContentStart { get; set; }

        public int ContentLength { get; set; }
    }

    /// <summary>
    /// Stands for the message that did not come in time.
    /// </summary>
    public class TimeoutMessage : ProtocolMessage
    {
    }
}
