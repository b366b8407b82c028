using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common;
using Devices.Common.Interfaces;
using Devices.Common.Interfaces.Protocol;
using Devices.Common.Protocol.Message;
using Devices.Communication.Lorsatix.Internal;
using Devices.Communication.Lorsatix.Protocol.Command;
using DevicesComm.Lorsatix;

namespace Devices.Communication.Lorsatix.Protocol.Message
{
    /// <summary>
    /// A one-byte answer of the device in plain (not RPC) mode.
    /// </summary>
    public class LorsatixMessage : ProtocolMessage
    {
        public byte Response { get; set; }
    }

    /// <summary>
    /// A frame from the device in XML-RPC mode. It has the layout of the host's frame
    /// (<see cref="LorsatixXmlRpcCommand.WriteToBuffer"/>): payload = stream id, sequence id, content; no payload = no stream id.
    /// </summary>
    public class LorsatixXmlRpcMessage : ProtocolMessage
    {
        public uint Flags { get; set; }

        public uint? StreamId { get; set; }

        public uint? SequenceId { get; set; }

        /// <summary>
        /// The content as text, up to its first NUL.
        /// </summary>
        public string Payload
        {
            get
            {
                int end = Array.IndexOf(RawContent, (byte)0, ContentStart, ContentLength);
                return Encoding.UTF8.GetString(RawContent, ContentStart, (end < 0 ? ContentStart + ContentLength : end) - ContentStart);
            }
        }

        /// <summary>
        /// The device took the frame that <paramref name="command"/> wrote last: the same stream and sequence, no content.
        /// </summary>
        public bool IsAck(LorsatixXmlRpcCommand command)
        {
            return StreamId.HasValue && ContentLength == 0 && StreamId == command.StreamId && SequenceId == command.SequenceId - 1;
        }

        /// <summary>
        /// While it takes a command, the device answers a frame it could not read with an empty frame.
        /// </summary>
        public bool IsNack()
        {
            return !StreamId.HasValue;
        }
    }

    /// <summary>
    /// One streamed PID sample: content = PID index (u16), size in bytes (u8), milliseconds since the previous sample (u32),
    /// raw value (u32), all big-endian.
    /// </summary>
    public class LorsatixPidDataMessage : LorsatixXmlRpcMessage, IDataMessage
    {
        public const int SampleLength = 11;

        public bool IsPidDataMessage => true;

        public int PidIndex { get; set; }

        public byte Size { get; set; }

        public uint TimeOffsetMs { get; set; }

        public ulong UnsignedValue { get; set; }

        public long SignedValue
        {
            get
            {
                int bits = 64 - 8 * Math.Clamp((int)Size, 1, 4);
                return ((long)UnsignedValue << bits) >> bits;
            }
        }
    }

    /// <summary>
    /// Reads the device's bytes: single answer bytes in plain mode, PSLIP frames in XML-RPC mode. A frame whose CRC
    /// does not match is dropped.
    /// </summary>
    public class LorsatixXmlRpcMessageParser : IMessageCollector
    {
        /// <summary>
        /// Frame flag of the device: the frame holds one streamed PID sample.
        /// </summary>
        public const uint PSLIP_FLAG_PID_DATA = 0x00000008;

        public static int MessageCount;
        public static int PartialCount;

        private readonly List<byte> Pending = new List<byte>();

        public IEnumerable<ProtocolMessage> Collect(byte[] data, long modeHint)
        {
            var messages = new List<ProtocolMessage>();
            if (modeHint != Enums.LORSATIX_XmlRpc)
            {
                messages.AddRange(data.Select(b => new LorsatixMessage { Response = b }));
                return messages;
            }

            Pending.AddRange(data);
            int end;
            while ((end = Pending.IndexOf(PSlip.PSLIP_END)) >= 0)
            {
                var frame = Pending.Take(end).ToArray();
                Pending.RemoveRange(0, end + 1);
                if (frame.Length > 0)
                {
                    var message = Parse(frame, 0, frame.Length);
                    if (message != null)
                    {
                        MessageCount++;
                        messages.Add(message);
                    }
                }
            }
            PartialCount = Pending.Count > 0 ? PartialCount + 1 : 0;
            return messages;
        }

        public void Reset()
        {
            Pending.Clear();
        }

        /// <param name="escaped">A frame without its PSLIP_END bytes.</param>
        /// <returns>The message, or null if the frame is short, badly escaped or fails its CRC.</returns>
        public static LorsatixXmlRpcMessage Parse(byte[] escaped, int offset, int length)
        {
            string error = null;
            var frame = new byte[length];
            int frameLength = PSlip.Unescape(escaped, frame, offset, length, ref error);
            if (frameLength < 16)
            {
                return null;
            }

            var seed = new byte[32];
            Buffer.BlockCopy(frame, 0, seed, 0, 8);
            Buffer.BlockCopy(LorsatixXmlRpcCommand.ArcSeed, 0, seed, 8, 24);
            var rc = new RC4 { Key = seed };

            var flagBytes = new byte[4];
            rc.Encode(flagBytes, 0, frame, 8, 4);
            var data = new byte[frameLength - 16];
            rc.Encode(data, 0, frame, 12, data.Length);

            uint crc = ~CRCStream.CRC32(data, 0, data.Length, LorsatixXmlRpcCommand.CRC_INIT);
            crc = ~CRCStream.CRC32(frame, 0, 8, crc);
            crc = ~CRCStream.CRC32(flagBytes, 0, 4, crc);
            if (crc != BinaryHelper.ReadBigEndianUInt(frame, frameLength - 4))
            {
                return null;
            }

            uint flags = BinaryHelper.ReadBigEndianUInt(flagBytes, 0);
            if ((flags & LorsatixXmlRpcCommand.PSLIP_FLAG_LZF) != 0)
            {
                var inflated = new byte[LorsatixXmlRpcCommand.SEQUENCE_SIZE * 2 + 8];
                int inflatedLength = new Lzf.LZF().Decompress(data, data.Length, inflated, inflated.Length);
                data = inflated.Take(inflatedLength).ToArray();
            }

            var message = (flags & PSLIP_FLAG_PID_DATA) != 0 && data.Length >= 8 + LorsatixPidDataMessage.SampleLength
                ? new LorsatixPidDataMessage
                {
                    PidIndex = BinaryHelper.ReadBigEndianShort(data, 8),
                    Size = data[10],
                    TimeOffsetMs = BinaryHelper.ReadBigEndianUInt(data, 11),
                    UnsignedValue = BinaryHelper.ReadBigEndianUInt(data, 15),
                }
                : new LorsatixXmlRpcMessage();
            message.Flags = flags;
            message.RawContent = data;
            if (data.Length >= 8)
            {
                message.StreamId = BinaryHelper.ReadBigEndianUInt(data, 0);
                message.SequenceId = BinaryHelper.ReadBigEndianUInt(data, 4);
                message.ContentStart = 8;
                message.ContentLength = data.Length - 8;
            }
            return message;
        }
    }
}
