/*
 * Runs one XML-RPC call as a sequence of atomic exchanges yielded to whatever drives the
 * enumerator. Worker formats the context's command with its stream ID and joins it with any
 * attachment. It sends the result through CommandWriteWorker, which resends on NACK, then collects
 * the reply into the context through ResponseReadWorker. The reply is split at its first zero byte
 * into ResponseXml and Binary. The static parser counters are reset at the start of each call.
 */
using Common;
using Devices.Communication.Lorsatix.Protocol.Command;
using Devices.Communication.Lorsatix.Protocol.Message;
using Devices.Common.Interfaces;
using Devices.Common.Protocol;
using Devices.Common.Protocol.Command;
using Devices.Common.Protocol.Message;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Devices.Communication.Lorsatix.Toolkit
{
    internal static class XmlRpcIteratorBlock
    {
        public static IEnumerator<IAtomicEvent> Worker(object context_)
        {
            XmlRpcContext context = (XmlRpcContext)context_;

            // A command without {0} is rejected before anything is sent, since the stream ID has
            // nowhere to go.
            if (context.Command.IndexOf("{0}", StringComparison.Ordinal) == -1)
                throw new FormatException(
                    "rpc-xml command string needs a '{0}' where the sequence number will be inserted!");
                        
            context.OnProgress(0);
            LorsatixXmlRpcMessageParser.MessageCount = LorsatixXmlRpcMessageParser.PartialCount = 0;

            context.Command = String.Format(context.Command, context.StreamId);

            BinaryReader responseReader = BuildRpcCommand(context.Command, context.Binary);
            var packetStream = responseReader.BaseStream;
            var cmd = new LorsatixXmlRpcCommand(responseReader, context.StreamId, 0);

            var commandWriter = CommandWriteWorker(packetStream, cmd, context);

            while (commandWriter.MoveNext())
                yield return commandWriter.Current;

            // With an attachment, progress was reported as bytes sent; without one, a single 1
            // marks the command as sent.
            if ((context.Binary?.Length ?? 0) == 0)
                context.OnProgress(1);

            context.ReadStream = new MemoryStream();
            context.SeparatorIndex = -1;

            var responseWriter = ResponseReadWorker(context);

            while (responseWriter.MoveNext())
                yield return responseWriter.Current;

            // No zero byte means the whole reply is XML.
            if (context.SeparatorIndex == -1)
                context.SeparatorIndex = (int)context.ReadStream.Length;

            // GetBuffer can be longer than the data, so only Length bytes are used. Example:
            // "<a/>", a zero and "XYZ" give length 8 and separator 4, so ResponseXml is "<a/>" and
            // Binary is the 3 bytes "XYZ".
            byte[] response = context.ReadStream.GetBuffer();
            context.ResponseXml = Encoding.UTF8.GetString(response, 0, context.SeparatorIndex);
            if (context.SeparatorIndex < context.ReadStream.Length)
            {
                context.Binary = response
                    .Skip(context.SeparatorIndex + 1)
                    .Take((int)context.ReadStream.Length - (context.SeparatorIndex + 1))
                    .ToArray();
            }
        }

        /// <summary>
        /// Writes the UTF-8 XML, then a zero separator and the attachment only when the attachment
        /// is non-empty. The stream is rewound so the command reads from the start.
        /// </summary>
        private static BinaryReader BuildRpcCommand(string xmlDocument, byte[] binaryAttachment)
        {
            byte[] xmlBytes = Encoding.UTF8.GetBytes(xmlDocument);
            int initialCapacity = xmlBytes.Length;

            if ((binaryAttachment?.Length ?? -1) > 0)
                initialCapacity += binaryAttachment.Length + 1;

            MemoryStream backingStream = new MemoryStream(initialCapacity);
            backingStream.Write(xmlBytes, 0, xmlBytes.Length);

            if ((binaryAttachment?.Length ?? -1) > 0)
            {
                backingStream.WriteByte(0);
                backingStream.Write(binaryAttachment, 0, binaryAttachment.Length);
            }

            backingStream.Seek(0, SeekOrigin.Begin);
            return new BinaryReader(backingStream);
        }

        private static IEnumerator<IAtomicEvent> CommandWriteWorker(Stream strm, LorsatixXmlRpcCommand cmd, XmlRpcContext context)
        {
            // Resends allowed since the last acknowledged exchange.
            int resendsLeft = 4;

            while (!cmd.IsComplete)
            {
                yield return new AtomicExchange<LorsatixXmlRpcMessage>(null)
                {
                    Command = _ => cmd,
                    DispositionOverride = (status, msg) => DispositionLorsatixMessage(status, msg, cmd),
                    JunkMessageTolerance = 1,
                    Timeout = TimeSpan.FromSeconds(1),
                    RecoverOnFailure = (status, msg) =>
                    {
                        // A NACK becomes Malformed, so the command rewinds and is resent up to
                        // four times in a row; any other failure ends recovery.
                        if (status == CommandResult.Malformed && resendsLeft > 0)
                        {
                            cmd.Rewind();
                            resendsLeft--;
                            return true;
                        }
                        return false;
                    },
                    OnExpectedResult = (_, __) =>
                {
                    // Each acknowledged exchange restores the full resend allowance.
                    resendsLeft = 4;          
                }
                };
                // Progress is the byte position in the outgoing stream, and it is reported only
                // when an attachment exists.
                if ((context.Binary?.Length ?? 0) > 0)
                    context.OnProgress((int)strm.Position);

                if (cmd.IsComplete)
                {
                    // After the last chunk is acknowledged, one more exchange is sent with the
                    // payload cleared and no disposition or timeout overrides.
                    cmd.SetPayload(null, null, 0);

                    yield return new AtomicExchange<LorsatixXmlRpcMessage>(null)
                    {
                        Command = _ => cmd
                    };
                }
            }
        }

        /// <summary>
        /// An ack for this command maps to Success and a NACK to Malformed, which RecoverOnFailure
        /// resends; any other message keeps the incoming status.
        /// </summary>
        private static CommandResult DispositionLorsatixMessage(CommandResult status, ProtocolMessage msg, LorsatixXmlRpcCommand cmd)
        {
            var tmp = (msg as LorsatixXmlRpcMessage);
            if (tmp != null)
            {
                if (tmp.IsAck(cmd))
                    return CommandResult.Success;

                if (tmp.IsNack())
                    return CommandResult.Malformed;
            }
            return status;
        }

        /// <summary>
        /// Requests reply chunks one at a time until a message without a stream ID arrives. New
        /// content is appended to ReadStream and the first zero byte is located as it arrives.
        /// </summary>
        private static IEnumerator<IAtomicEvent> ResponseReadWorker(XmlRpcContext context)
        {
            ProtocolCommand responseCommand = null;
            bool isDone = false;
            uint lastStreamId = 0, lastSequenceId = 0;
            while (!isDone)
            {
                yield return new AtomicExchange<LorsatixXmlRpcMessage>(null)
                {
                    Command = _ => responseCommand ?? new NopCommand(),
                    Timeout = responseCommand == null ? TimeSpan.FromSeconds(90) : (TimeSpan?)null,
                    DispositionOverride = (status, protocolMessage) =>
                    {
                        // Once a stream has been seen, a message from a different stream is
                        // reported as Mismatch.
                        if (protocolMessage is LorsatixXmlRpcMessage message && message.StreamId.HasValue && lastStreamId != 0 && lastStreamId != message.StreamId.Value) return CommandResult.Mismatch;
                  
                        return status;
                    },
                    OnExpectedResult = (status, msg) =>
                    {
                        // A repeat of the last stream and sequence pair is not appended again.
                        // Because both start at 0, a first message with stream 0 and sequence 0
                        // counts as a repeat.
                        if (msg.StreamId != null && !(msg.StreamId == lastStreamId && msg.SequenceId == lastSequenceId))
                        {
                            if (context.SeparatorIndex != -1)
                            {
                                context.ReadStream.Write(msg.RawContent, msg.ContentStart, msg.ContentLength);
                            }
                            else
                            {
                                // Bytes are scanned one at a time only until the separator is
                                // found. SeparatorIndex is the length before the zero is written,
                                // so the zero sits at that index and Binary starts one byte later.
                                for (int i = 0; i < msg.ContentLength; ++i)
                                {
                                    byte b = (byte)(msg.RawContent[msg.ContentStart + i]);

                                    if (context.SeparatorIndex == -1 && b == '\0')
                                        context.SeparatorIndex = (int)context.ReadStream.Length;

                                    context.ReadStream.WriteByte(b);
                                }
                            }

                            lastStreamId = msg.StreamId.Value;
                            lastSequenceId = msg.SequenceId.Value;
                          
                            context.OnProgress((int)context.ReadStream.Length);
      
                        }

                        if (msg.StreamId != null)
                            responseCommand = new LorsatixXmlRpcCommand(null, lastStreamId, lastSequenceId) { HaltFlag = context.HaltFlag };

                        if (!(msg.StreamId != null)) isDone = true;

                        // While the halt flag is set, each received message is followed by a 50 ms
                        // pause.
                        if (context.HaltFlag) Thread.Sleep(50);
                    }
                };
            }
            
            // A final command with no stream ID is sent, and this exchange expects a
            // TimeoutMessage after 1 ms rather than a reply.
            yield return new AtomicExchange<TimeoutMessage>(null)
            {
                Command = _ => new LorsatixXmlRpcCommand(null, null, 0),
                Timeout = TimeSpan.FromMilliseconds(1)
            };

            // Records whether the halt flag was still set when reading finished.
            context.DataStreamingHasBeenHalted = context.HaltFlag;
        }
    }


}
