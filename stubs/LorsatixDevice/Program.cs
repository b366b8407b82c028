// Stand-in for the Lorsatix device (a USB-serial tuner/logger): answers the project's own protocol on a serial port.
// Plain mode: baud check 0x5A -> 0x47, switch to RPC mode 0x5E -> 0x48. RPC mode: PSLIP frames as the host writes them
// (LorsatixXmlRpcCommand), read with the project's own parser; each request chunk is acked with an empty frame of its
// stream and sequence, each answer is sent frame by frame as the host acks, and ends with a frame without payload.
// Usage: dotnet LorsatixDevice.dll <serial port> [--refuse-baud]
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Common;
using Devices.Communication.Lorsatix.Internal;
using Devices.Communication.Lorsatix.Protocol;
using Devices.Communication.Lorsatix.Protocol.Command;
using Devices.Communication.Lorsatix.Protocol.Message;
using DevicesComm.Lorsatix;

namespace LorsatixDevice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using var port = new SerialPort(args[0], 115200);
            port.Open();
            Console.WriteLine("ready");
            new Device(port, args.Contains("--refuse-baud")).Run();
        }
    }

    internal class Device
    {
        private const string Vin = "1GC1KVEG0GF123456";
        private readonly SerialPort Port;
        private readonly bool RefuseBaud;
        private readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>
        {
            { "/logs/run1.log", Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 3000).Select(i => $"{i};"))) },
            { "/logs/run2.log", new byte[] { 1, 2, 3, 0x13, 0x34, 0 } },
            { "/config/tool.cfg", Encoding.ASCII.GetBytes("units=us") },
        };

        private bool RpcMode, ExitPending, Streaming;
        private readonly List<byte> Pending = new List<byte>();
        private readonly List<byte> Request = new List<byte>();
        private uint StreamId;
        private uint? LastRequestSequence;
        private readonly Queue<byte[]> Answer = new Queue<byte[]>();
        private uint AnswerSequence;
        private List<(uint address, byte size)> StreamPids;
        private int NextPid, SamplesSent;
        private DateTime LastSample;

        public Device(SerialPort port, bool refuseBaud)
        {
            Port = port;
            RefuseBaud = refuseBaud;
        }

        public void Run()
        {
            var buffer = new byte[4096];
            while (true)
            {
                int read = Port.Read(buffer, 0, buffer.Length);
                for (int i = 0; i < read; i++)
                {
                    if (RpcMode)
                    {
                        OnFrameByte(buffer[i]);
                    }
                    else
                    {
                        OnPlainByte(buffer[i]);
                    }
                }
            }
        }

        private void OnPlainByte(byte b)
        {
            if (b == LorsatixCommand.BaudCheck)
            {
                Send(new[] { RefuseBaud ? (byte)0x3F : LorsatixCommand.BaudOkay });
            }
            else if (b == ANT.LongDistanceCommand.A_SCI_CMD__TO__RPCMODE && !RefuseBaud)
            {
                Send(new[] { ANT.LongDistanceCommand.A_SCI_RSP__TO__RPCMODE_ACK });
                RpcMode = true;
            }
        }

        private void OnFrameByte(byte b)
        {
            if (b != PSlip.PSLIP_END)
            {
                Pending.Add(b);
                return;
            }
            if (Pending.Count == 0)
            {
                return;
            }
            var frame = Pending.ToArray();
            Pending.Clear();
            var message = LorsatixXmlRpcMessageParser.Parse(frame, 0, frame.Length);
            if (message == null)
            {
                if (Request.Count > 0 || LastRequestSequence.HasValue)
                {
                    Send(Frame(null, 0, new byte[0], 0));
                }
                return;
            }
            OnFrame(message);
        }

        private void OnFrame(LorsatixXmlRpcMessage message)
        {
            if (Answer.Count > 0 || Streaming || AnswerSequence > 0)
            {
                if (message.StreamId == StreamId && message.SequenceId == AnswerSequence - 1)
                {
                    bool halt = (message.Flags & LorsatixXmlRpcCommand.PSLIP_FLAG_HALT) != 0;
                    SendNextAnswerFrame(halt);
                }
                return;
            }

            if (message.StreamId.HasValue)
            {
                if (message.SequenceId != LastRequestSequence)
                {
                    Request.AddRange(message.RawContent.Skip(message.ContentStart).Take(message.ContentLength));
                    LastRequestSequence = message.SequenceId;
                }
                StreamId = message.StreamId.Value;
                Send(Frame(StreamId, message.SequenceId.Value, new byte[0], 0));
            }
            else if (Request.Count > 0)
            {
                Send(Frame(StreamId, LastRequestSequence.Value + 1, new byte[0], 0));
                var request = Request.ToArray();
                Request.Clear();
                LastRequestSequence = null;
                Answer.Clear();
                foreach (var chunk in Answer_(request).Chunk(LorsatixXmlRpcCommand.SEQUENCE_SIZE))
                {
                    Answer.Enqueue(chunk);
                }
                AnswerSequence = 0;
                SendNextAnswerFrame(false);
            }
            else if (ExitPending)
            {
                ExitPending = false;
                RpcMode = false;
            }
        }

        private void SendNextAnswerFrame(bool halt)
        {
            if (Streaming && !halt && Answer.Count == 0)
            {
                System.Threading.Thread.Sleep(5);
                Send(NextSample());
            }
            else if (Answer.Count > 0 && !halt)
            {
                Send(Frame(StreamId, AnswerSequence, Answer.Dequeue(), 0));
            }
            else
            {
                Streaming = false;
                AnswerSequence = 0;
                Answer.Clear();
                Send(Frame(null, 0, new byte[0], 0));
                return;
            }
            AnswerSequence++;
        }

        private byte[] NextSample()
        {
            var now = DateTime.UtcNow;
            var (address, size) = StreamPids[NextPid];
            uint value = (uint)(SamplesSent++ / StreamPids.Count + address) & (size >= 4 ? uint.MaxValue : (1u << (8 * size)) - 1);
            var sample = new byte[LorsatixPidDataMessage.SampleLength];
            BinaryHelper.WriteBigEndianShort(sample, 0, (ushort)NextPid);
            sample[2] = size;
            BinaryHelper.WriteBigEndianUInt(sample, 3, (uint)(now - LastSample).TotalMilliseconds);
            BinaryHelper.WriteBigEndianUInt(sample, 7, value);
            LastSample = now;
            NextPid = (NextPid + 1) % StreamPids.Count;
            return Frame(StreamId, AnswerSequence, sample, LorsatixXmlRpcMessageParser.PSLIP_FLAG_PID_DATA);
        }

        /// <returns>The answer to a request: its XML, then a NUL and binary data where the query returns some.</returns>
        private byte[] Answer_(byte[] request)
        {
            int nul = Array.IndexOf(request, (byte)0);
            var query = XDocument.Parse(Encoding.UTF8.GetString(request, 0, nul < 0 ? request.Length : nul)).Descendants("pred_rpc_query").First();
            string seq = query.Parent.Attribute("seq")?.Value;
            string Arg(string name) => query.Attribute(name)?.Value;
            string status = "Success";
            object body = null;
            byte[] binary = null;
            string file = Arg("file");

            switch (Arg("query"))
            {
                case "get_tool_info":
                    body = new XElement("pred_version", new XAttribute("version", "2.1.0"), new XAttribute("type", "LD2"), new XAttribute("part", "7143"),
                        new XAttribute("name", "Lorsatix stand-in"), new XAttribute("date", "2026-01-01"), new XAttribute("protocol", "2"),
                        new XAttribute("id", "LSX0001"), new XAttribute("is_married", "0"), new XAttribute("rpc_xml_protocol", "1"));
                    break;
                case "get_vehicle_id":
                    body = new XElement("get_vehicle_id", new XAttribute("transport_bus", "CAN"), new XAttribute("vin", Vin), new XAttribute("key_on", "1"), new XAttribute("ecu_count", "2"),
                        new XElement("ctlr", new XAttribute("name", "ECM"), new XElement("calibration", new XAttribute("id", "12654321"), new XAttribute("name", "OS"))),
                        new XElement("ctlr", new XAttribute("name", "TCM"), new XElement("calibration", new XAttribute("id", "24256789"), new XAttribute("name", "OS"))));
                    break;
                case "get_status":
                    break;
                case "get_pid_supported":
                    var supported = (Arg("pid_list") ?? "").Chunk(4).Select(c => new string(c)).Where(a => Convert.ToUInt32(a, 16) % 2 == 0);
                    body = new XElement("get_pid_supported", new XAttribute("supported", string.Concat(supported)));
                    break;
                case "ld2_stream_start":
                    int count = int.Parse(Arg("param_count"));
                    StreamPids = Enumerable.Range(0, count).Select(i => (Convert.ToUInt32(Arg($"p{i:X2}"), 16), Convert.ToByte(Arg($"s{i:X2}"), 16))).ToList();
                    Streaming = count > 0;
                    NextPid = SamplesSent = 0;
                    LastSample = DateTime.UtcNow;
                    break;
                case "file_list_directory":
                    string dir = Arg("dir").TrimEnd('/') + "/";
                    string filter = Arg("filter") ?? "";
                    body = new XElement("file_list_directory", new XAttribute("dir", Arg("dir")),
                        Files.Where(f => f.Key.StartsWith(dir) && f.Key.EndsWith(filter.TrimStart('*')))
                             .Select(f => new XElement("file", new XAttribute("name", f.Key.Substring(dir.Length)), new XAttribute("size", f.Value.Length))));
                    break;
                case "file_crc32":
                    if (Files.TryGetValue(file, out var crcData))
                        body = new XElement("crc32", new XAttribute("file", file), new XAttribute("hex", "0x" + (~CRCStream.CRC32(crcData, 0, crcData.Length, uint.MaxValue)).ToString("X8")));
                    else
                        status = "FileNotFound";
                    break;
                case "file_export":
                    status = Files.TryGetValue(file, out binary) ? status : "FileNotFound";
                    break;
                case "file_import":
                    Files[file] = request.Skip(nul + 1).ToArray();
                    break;
                case "file_delete":
                    status = Files.Remove(file) ? status : "FileNotFound";
                    break;
                case "bus_write_packet":
                    var packet = Convert.FromHexString(Arg("packet"));
                    packet[0] += 0x40;
                    body = new XElement("bus_write_packet", new XAttribute("response", Convert.ToHexString(packet)));
                    break;
                case "exit_rpc_loop":
                    ExitPending = true;
                    break;
                default:
                    status = "UnknownQuery";
                    break;
            }

            var xml = new XElement("pred_rpc", new XAttribute("seq", seq), new XElement("pred_rpc_response", new XAttribute("status", status), body)).ToString(SaveOptions.DisableFormatting);
            var answer = Encoding.UTF8.GetBytes(xml).ToList();
            if (binary != null || Streaming)
            {
                answer.Add(0);
                answer.AddRange(binary ?? new byte[0]);
            }
            return answer.ToArray();
        }

        /// <summary>
        /// A frame in the layout of the host's (LorsatixXmlRpcCommand.WriteToBuffer), with the device's flags.
        /// </summary>
        private static byte[] Frame(uint? streamId, uint sequenceId, byte[] content, uint flags)
        {
            var data = new byte[streamId.HasValue ? content.Length + 8 : 0];
            if (streamId.HasValue)
            {
                BinaryHelper.WriteBigEndianUInt(data, 0, streamId.Value);
                BinaryHelper.WriteBigEndianUInt(data, 4, sequenceId);
                Buffer.BlockCopy(content, 0, data, 8, content.Length);
            }
            if (data.Length > LorsatixXmlRpcCommand.COMPRESSED_SIZE_THRESHOLD)
            {
                var compressed = new byte[data.Length];
                int length = new Lzf.LZF().Compress(data, data.Length, compressed, compressed.Length);
                if (length > 0)
                {
                    data = compressed.Take(length).ToArray();
                    flags |= LorsatixXmlRpcCommand.PSLIP_FLAG_LZF;
                }
            }

            var preseed = RandomNumberGenerator.GetBytes(8);
            var seed = new byte[32];
            Buffer.BlockCopy(preseed, 0, seed, 0, 8);
            Buffer.BlockCopy(LorsatixXmlRpcCommand.ArcSeed, 0, seed, 8, 24);
            var rc = new RC4 { Key = seed };
            var flagBytes = new byte[4];
            BinaryHelper.WriteBigEndianUInt(flagBytes, 0, flags);
            var encodedFlags = new byte[4];
            rc.Encode(encodedFlags, 0, flagBytes, 0, 4);
            var encodedData = new byte[data.Length];
            rc.Encode(encodedData, 0, data, 0, data.Length);

            uint crc = ~CRCStream.CRC32(data, 0, data.Length, LorsatixXmlRpcCommand.CRC_INIT);
            crc = ~CRCStream.CRC32(preseed, 0, 8, crc);
            crc = ~CRCStream.CRC32(flagBytes, 0, 4, crc);
            var crcBytes = new byte[4];
            BinaryHelper.WriteBigEndianUInt(crcBytes, 0, crc);

            var buffer = new byte[2 * (data.Length + 16) + 2];
            int offset = 0;
            buffer[offset++] = PSlip.PSLIP_END;
            offset += PSlip.Copy(buffer, offset, preseed);
            offset += PSlip.Copy(buffer, offset, encodedFlags);
            offset += PSlip.Copy(buffer, offset, encodedData);
            offset += PSlip.Copy(buffer, offset, crcBytes);
            buffer[offset++] = PSlip.PSLIP_END;
            return buffer.Take(offset).ToArray();
        }

        private void Send(byte[] bytes)
        {
            Port.Write(bytes, 0, bytes.Length);
        }
    }
}
