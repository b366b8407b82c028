using Devices.Common.Protocol.Command;

namespace Devices.Communication.Lorsatix.Protocol.Command
{
    /// <summary>
    /// A one-byte command of the device's plain (not RPC) mode.
    /// </summary>
    public class PlainLorsatixCommand : ProtocolCommand
    {
        public PlainLorsatixCommand(byte command, bool expectsResponse)
        {
            Command = command;
            ExpectsResponse = expectsResponse;
        }

        public byte Command { get; }

        public bool ExpectsResponse { get; }

        public override int PacketSize => 1;

        public override int WriteToBuffer(byte[] buffer, ushort MessageIndex)
        {
            buffer[0] = Command;
            return 1;
        }

        protected override string VirtualToString()
        {
            return string.Format("Plain command {0:X2}", Command);
        }
    }

    /// <summary>
    /// The plain-mode baud check, under the names the toolkit uses for <see cref="Enums.CommandNumbers"/> and <see cref="Enums.ResponseNumbers"/>.
    /// </summary>
    public static class LorsatixCommand
    {
        public const byte BaudCheck = (byte)Enums.CommandNumbers.BaudCheck;
        public const byte BaudOkay = (byte)Enums.ResponseNumbers.BaudCheck;
    }

    /// <summary>
    /// The switch into RPC mode, under the names the toolkit uses for <see cref="Enums.CommandNumbers"/> and <see cref="Enums.ResponseNumbers"/>.
    /// </summary>
    public static class ANT
    {
        public static class LongDistanceCommand
        {
            public const byte A_SCI_CMD__TO__RPCMODE = (byte)Enums.CommandNumbers.EnterRpcMode;
            public const byte A_SCI_RSP__TO__RPCMODE_ACK = (byte)Enums.ResponseNumbers.EnterRpcMode;
        }
    }
}
