/*
 * Wraps a shared device protocol object in a session that talks to a Lorsatix device over its XML
 * RPC channel. The constructor switches the device into RPC mode, and Dispose tries to switch it
 * back. Every query is built as a pred_rpc XML command and run through Protocol.RunCommandList
 * with XmlRpcIteratorBlock.Worker. MessageStreamPredicate decides which incoming messages belong
 * to that command's context. Tool and vehicle identity are fetched lazily and cached as tasks. PID
 * support checks are split into size-limited batches, and PID streaming is started and stopped
 * through a single shared PidDataStreamingContext.
 */
using Common.Toolkit;
using DataLogging.Lorsatix;
using Devices.Common;
using Devices.Common.Interfaces;
using Devices.Common.Interfaces.Devices;
using Devices.Common.Interfaces.Protocol;
using Devices.Common.Protocol.Message;
using Devices.Common.Toolkit;
using Devices.Communication.Lorsatix.Interfaces;
using Devices.Communication.Lorsatix.Protocol.Command;
using Devices.Communication.Lorsatix.Protocol.Message;
using Devices.Communication.Lorsatix.Toolkit.LorsatixRpcResponse;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Devices.Communication.Lorsatix.Toolkit
{
    public class LorsatixRpcSession : ILorsatixRpcSession
    {
        /// <summary>
        /// TryNormalizeXmlMessage cuts a payload right after the first occurrence of this closing
        /// tag and throws away anything that follows it.
        /// </summary>
        private const string XML_RPC_CLOSE_TAG = "</pred_rpc>";
        /// <summary>
        /// MaxStreamingPidCount exposes this limit. At 200, every stream index written by
        /// StartStreamLd2 fits in two hex digits (200 is 0xC8).
        /// </summary>
        private const int MAX_STREAMING_PID_COUNT = 200;

        /// <summary>
        /// A value that is shared with the Device object.
        /// </summary>
        private ILorsatixProtocol Protocol;

        /// <summary>
        /// The caches hold tasks rather than values, so the first reader starts the query and later
        /// readers reuse the same result. A cached task is never reset, so a query that failed
        /// rethrows on every later read.
        /// </summary>
        private Task<ToolInfo> _ToolInfo;
        private Task<LorsatixRpcResponse.VehicleInfo> _CachedVehicleInfo;

        public string DaqProviderName => "LorsatixDaqProvider";
        /// <summary>
        /// StartStreamingPidData sets this, and StopStreamingPidData clears it only after the
        /// device has confirmed the halt. While it is non-null, no new stream can be started.
        /// </summary>
        private XmlRpcContext PidDataStreamingContext { get; set; }
        /// <summary>
        /// A null context gives a null bool?, and null compared with false is false, so no session
        /// reports inactive.
        /// </summary>
        public bool PidDataStreamingIsActive => PidDataStreamingContext?.DataStreamingHasBeenHalted == false;

        /// <summary>
        /// Use lazy loading for this one rather than loading it at construction.
        /// </summary>
        public ToolInfo ToolInfo
        {
            // The first read starts GetToolInfo on the thread pool and blocks the caller until it
            // finishes. The value is null if the response had no pred_version element.
            get { return (_ToolInfo ?? (_ToolInfo = Task.Run(async () => await GetToolInfo().ConfigureAwait(false)))).GetAwaiter().GetResult(); }
        }

        public LorsatixRpcResponse.VehicleInfo CachedVehicleInfo
        {
            // Blocks on the first read just like ToolInfo. The value is null when the response has
            // no get_vehicle_id element.
            get { return (_CachedVehicleInfo ?? (_CachedVehicleInfo = Task.Run(async () => await GetVehicleInfo().ConfigureAwait(false)))).GetAwaiter().GetResult(); }
        }

        public string Id
        {
            // Falls back to an empty string when the tool info or its id is missing. The first
            // read may block while tool info is queried.
            get { return ToolInfo?.Id ?? string.Empty; }
        }

        public string Vin
        {
            // Falls back to an empty string when there is no vehicle info or no vin. The first
            // read may block on the vehicle query.
            get { return CachedVehicleInfo?.Vin ?? string.Empty; }
        }

        public int MaxStreamingPidCount => MAX_STREAMING_PID_COUNT;

        /// <summary>
        /// The switch to RPC mode runs synchronously inside the constructor. If it reports failure,
        /// Protocol is cleared before throwing, so no half-built session keeps the reference.
        /// EnterRpcMode can also throw on its own when it cannot determine the mode.
        /// </summary>
        internal LorsatixRpcSession(ILorsatixProtocol protocol)
        {
            Protocol = protocol;

            if (!Task.Run(async () => await EnterRpcMode().ConfigureAwait(false)).GetAwaiter().GetResult())
            {
                Protocol = null;
                throw new Exception("Lorsatix device failed to enter RPC mode.");
            }
        }

        /// <summary>
        /// Compares by identity only, so callers can tell which protocol instance backs this
        /// session. After Dispose, Protocol is null and this returns false for any non-null
        /// protocol.
        /// </summary>
        public bool ProtocolInstanceMatches(IDaqDeviceProtocol protocol)
        {
            return ReferenceEquals(Protocol, protocol);
        }

        /// <summary>
        /// Builds the command text by hand, with the seq attribute written as the literal {0}. For
        /// example, "get_status" with no attributes gives &lt;pred_rpc
        /// seq="{0}"&gt;&lt;pred_rpc_query query="get_status"  /&gt;&lt;/pred_rpc&gt;, with two
        /// spaces because the joined attribute list is empty. Values are inserted exactly as given.
        /// </summary>
        private async Task<XmlRpcContext> GenerallySpeaking(string query, Dictionary<string, string> attributes = null, byte[] fileData = null, Action<int> progress = null)
        {
            // With no attributes, string.Join gets an empty sequence and produces an empty
            // attribute section.
            attributes = attributes ?? new Dictionary<string, string>();

            var context = new XmlRpcContext()
            {
                Command = "<pred_rpc seq=\"{0}\"><pred_rpc_query query=\"" + query + "\" " + string.Join(" ", attributes.Select(kv => kv.Key + "=\"" + kv.Value + "\"")) + " /></pred_rpc>",
                Binary = fileData,
                OnProgress = progress ?? (_ => { })
            };
            // The predicate ties incoming messages to this context. The awaited context then
            // carries Success, ResponseXml, XDoc, Binary or Ex for the callers below to read.
            return await Protocol.RunCommandList(XmlRpcIteratorBlock.Worker, context, msg => MessageStreamPredicate(msg, context));
        }

        /// <summary>
        /// Works like the string overload, except that the command text comes from
        /// CommandBuilder.End(), which lets callers add attributes one at a time.
        /// </summary>
        private async Task<XmlRpcContext> GenerallySpeaking(CommandBuilder command, byte[] fileData = null, Action<int> progress = null)
        {
            var context = new XmlRpcContext()
            {
                Command = command.End(),
                Binary = fileData,
                OnProgress = progress ?? (_ => { })
            };
            return await Protocol.RunCommandList(XmlRpcIteratorBlock.Worker, context, msg => MessageStreamPredicate(msg, context));
        }

        /// <summary>
        /// Does not await RunCommandList. The context is returned at once while the command keeps
        /// running, so StartStreamLd2 can hand it back and StopStreamingPidData can later set
        /// HaltFlag on it.
        /// </summary>
        private XmlRpcContext IssueCommand(CommandBuilder command, byte[] fileData = null, Action<int> progress = null)
        {
            var context = new XmlRpcContext()
            {
                Command = command.End(),
                Binary = fileData,
                OnProgress = progress ?? (_ => { })
            };
            Protocol.RunCommandList(XmlRpcIteratorBlock.Worker, context, msg => MessageStreamPredicate(msg, context));
            return context;
        }

        /// <summary>
        /// Returns true immediately if the protocol already reports RPC mode. Otherwise it sends
        /// the switch command with a 10 second timeout and checks for the ack. It then confirms the
        /// switch with GetStatus under the RPC mode hint. If that probe fails, it restores the
        /// other hint and returns false when BaudCheck confirms standard mode, or throws when
        /// neither mode answers.
        /// </summary>
        private async Task<bool> EnterRpcMode()
        {
            bool success = Protocol.IsInRpcMode;

            if (!success)
            {
                LorsatixMessage response = await Protocol.SendAndReceive<LorsatixMessage>(new PlainLorsatixCommand(ANT.LongDistanceCommand.A_SCI_CMD__TO__RPCMODE, true), TimeSpan.FromSeconds(10));

                // The pause comes before the flush, so unexpected RPC data arriving after the
                // reply is discarded by FlushChannel.
                await Task.Delay(MAX_STREAMING_PID_COUNT);

                //flush any unexpected rpc data.
                Protocol.FlushChannel(true);

                success = response.Response == ANT.LongDistanceCommand.A_SCI_RSP__TO__RPCMODE_ACK; //response == RPC_MODE_CONFIRM

                if (success)
                {
                    // The hint changes before the probe, so GetStatus runs under the mode the
                    // device should now be in.
                    Protocol.ModeHint = 0x8001L;

                    // Blocks the running thread for 250 ms before the probe, unlike the awaited
                    // delay above.
                    Task.Delay(250).Wait();

                    //check whether we match 'standard' or 'xml rpc' mode as an indication as to whether we've made the jump.
                    if (!(success = await GetStatus()))
                    {
                        // Falls back to the hint used before the switch, so BaudCheck can test
                        // whether the device is still in standard mode.
                        Protocol.ModeHint = 0x8000L;
                        if (!(await LorsatixProtocolExtensions.BaudCheck(Protocol)))
                        {
                            throw new Exception("Lorsatix device failed to enter RPC communication mode. Subsequent attempt at standard communication failed as well. Present communication mode unkown.");
                        }
                    }
                }
            }
            // A false result means either no ack arrived, or the device acked but then still
            // answered in standard mode.
            return success;
        }

        /// <summary>
        /// Mirrors EnterRpcMode. It sends exit_rpc_loop, and after a successful reply it sets the
        /// standard hint and checks it with BaudCheck. If that check fails, it tries GetStatus
        /// under the RPC hint and throws when that fails too. It returns false only when the exit
        /// query itself did not succeed.
        /// </summary>
        private async Task<bool> ExitRpcMode()
        {
            bool success = !Protocol.IsInRpcMode;

            if (!success)
            {
                success = (await GenerallySpeaking("exit_rpc_loop")).Success;

                if (success)
                {
                    Protocol.ModeHint = 0x8000L;
                    Task.Delay(250).Wait();

                    //check whether we match 'standard' or 'xml rpc' mode as an indication as to whether we've made the jump.
                    if (!(await LorsatixProtocolExtensions.BaudCheck(Protocol)))
                    {
                        Protocol.ModeHint = 0x8001L;
                        if (!(await GetStatus()))
                        {
                            throw new Exception("Lorsatix device failed to exit RPC communication mode. Subsequent attempt at RPC-mode communication failed as well. Present communication mode unkown.");
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        ///   <para>
        /// Get the identification data for the connected Lorsatix tool. That data 
        /// is observable in the ToolInfo property
        /// </para>
        /// </summary>
        private async Task<ToolInfo> GetToolInfo()
        {
            // Throws if the context's XDoc is null, because the parser reads it without a check.
            return ParseToolInfoResponseXml(await GenerallySpeaking("get_tool_info"));
        }

        /// <summary>
        /// After parsing, every controller's BusId is overwritten with the fixed value below. The
        /// result is null when the response has no get_vehicle_id element.
        /// </summary>
        public async Task<LorsatixRpcResponse.VehicleInfo> GetVehicleInfo()
        {
            var vehiclesInfo = ParseVehicleResponseXml(await GenerallySpeaking("get_vehicle_id"));
            // If Controllers is null, the lifted comparison null > 0 is false, so the loop is
            // skipped instead of throwing.
            if (vehiclesInfo?.Controllers?.Count() > 0)
            {
                foreach(var controller in vehiclesInfo.Controllers)
                {
                    controller.BusId = "0x00000033";
                }
            }
            return vehiclesInfo;
        }

        /// <summary>
        /// Returns the raw response XML with no parsing, as do GetDiagnostics, GetFileList and
        /// QueryInterface.
        /// </summary>
        public async Task<string> GetAnalogConfig() => (await GenerallySpeaking("get_analog_config")).ResponseXml;

        public async Task<string> GetDiagnostics() => (await GenerallySpeaking("get_diagnostics")).ResponseXml;

        /// <summary>
        /// EnterRpcMode and ExitRpcMode use this as the probe for which mode the device is in.
        /// </summary>
        public async Task<bool> GetStatus() => (await GenerallySpeaking("get_status")).Success;

        /// <summary>
        /// The filter attribute is always sent, so the default gives filter="".
        /// </summary>
        public async Task<string> GetFileList(string startDirectory, string fileFilter = "") => (await GenerallySpeaking("file_list_directory", new Dictionary<string, string>()
        {
            {  "dir", startDirectory },
            {  "filter", fileFilter },
            {  "pub", "1" },
        })).ResponseXml;

        public async Task<string> QueryInterface(string name) => (await GenerallySpeaking("query_interface", new Dictionary<string, string>()
        {
            {  "name", name },
        })).ResponseXml;

        /// <summary>
        /// Reads the hex attribute of the first crc32 element, removes "0x", and parses the rest as
        /// hexadecimal. For example, hex="0x1A2B3C4D" becomes "1A2B3C4D", which is 439041101. A
        /// missing or blank attribute throws with the file path, and uint.Parse throws on digits
        /// that are not hex or on more than eight digits.
        /// </summary>
        public async Task<uint> GetCrc(string filePath)
        {
            var attr = new Dictionary<string, string>()
            {
                {  "file", filePath },
                {  "pub", "1" },
            };
            var result = await GenerallySpeaking("file_crc32", attr);
            if (result.Success)
            {
                var temp = (result.XDoc.XPathEvaluate("//crc32/@hex") as IEnumerable<object>)?.FirstOrDefault();
                var hexValue = (temp as XAttribute)?.Value.Replace("0x", string.Empty);

                if (string.IsNullOrWhiteSpace(hexValue))
                {
                    throw new Exception("Bad xml in response, could not get crc for file " + filePath);
                }

                return uint.Parse(hexValue, System.Globalization.NumberStyles.HexNumber);
            }
            else
            {
                // A failed query rethrows the exception stored in the context, or a new one naming
                // ResponseStatus when there is none.
                throw result.Ex ?? new Exception($"Crc failed with '{result.ResponseStatus}'");
            }
        }

        /// <summary>
        /// The progress callback goes into the context's OnProgress, so the worker can report
        /// transfer progress as an int.
        /// </summary>
        public async Task<string> GetLogData(string filePath, Action<int> progressCallback = null)
        {
            var attr = new Dictionary<string, string>()
            {
                {  "file", filePath },
                {  "pub", "1" },
            };
            return (await GenerallySpeaking("get_log_data", attr, progress: progressCallback)).ResponseXml;
        }

        /// <summary>
        /// Returns only the context's Binary; ReadFileExt is the variant to use when the caller
        /// needs status or error details.
        /// </summary>
        public async Task<byte[]> ReadFile(string filePath, Action<int> progressCallback = null)
        {
            var attr = new Dictionary<string, string>()
            {
                {  "file", filePath },
                {  "pub", "1" },
            };
            return (await GenerallySpeaking("file_export", attr, progress: progressCallback)).Binary;
        }

        /// <summary>
        /// Returns the whole context, so the caller can inspect Success, ResponseStatus and Ex
        /// itself.
        /// </summary>
        public async Task<XmlRpcContext> ReadFileExt(string filePath, Action<int> progressCallback = null)
        {
            var attr = new Dictionary<string, string>()
            {
                {  "file", filePath },
                {  "pub", "1" },
            };
            return await GenerallySpeaking("file_export", attr, progress: progressCallback);
        }

        /// <summary>
        /// fileData travels as the context's Binary alongside the file_import query, and only the
        /// Success flag is returned.
        /// </summary>
        public async Task<bool> WriteFile(string filePath, byte[] fileData, Action<int> progressCallback = null)
        {
            var attr = new Dictionary<string, string>()
            {
                {  "file", filePath },
                {  "pub", "1" },
            };
            return (await GenerallySpeaking("file_import", attr, fileData, progressCallback)).Success;
        }

        public async Task<XmlRpcContext> WriteFileExt(string filePath, byte[] fileData, Action<int> progressCallback = null)
        {
            var attr = new Dictionary<string, string>()
            {
                {  "file", filePath },
                {  "pub", "1" },
            };
            return await GenerallySpeaking("file_import", attr, fileData, progressCallback);
        }

        public async Task<XmlRpcContext> DeleteFileExt(string filePath)
        {
            var attr = new Dictionary<string, string>()
            {
                {  "file", filePath },
                {  "pub", "1" },
            };
            return await GenerallySpeaking("file_delete", attr);
        }

        /// <summary>
        /// The caller chooses the attribute name, so packetName becomes an XML attribute name and
        /// hexString its value.
        /// </summary>
        public async Task<XmlRpcContext> BusWritePacket(string packetName, string hexString)
        {
            return await GenerallySpeaking("bus_write_packet", new Dictionary<string, string>()
            {
                {  packetName, hexString },
            });
        }

        /// <summary>
        /// Sends a fixed two-byte packet built with HexStringBuilder through BusWritePacket under
        /// the attribute name "packet".
        /// </summary>
        public async Task<XmlRpcContext> StartCanDiagnosticSession()
        {
            return await this.BusWritePacket("packet", HexStringBuilder.Start()
                                                .Byte(0x10)
                                                .Byte(0x92).End()
            );
        }

        public async Task<XmlRpcContext> StartSciDiagnosticSession()
        {
            return await this.BusWritePacket("packet", HexStringBuilder.Start().Byte(0x22).Byte(0x04).End());
        }

        public event EventHandler<CheckPidSupportProgressEventArgs> CheckPidSupportProgress;

        /// <summary>
        /// Checks PIDs in batches of at most 90 on LD2 devices or 30 otherwise, and raises a
        /// progress event after each batch. For example, 70 distinct addresses on a device that is
        /// not LD2 give batches of 30, 30 and 10. The events then report 30, 60 and 70 of 70
        /// checked, at 33.3, 66.7 and 100 percent. Addresses that are not reported as supported, or
        /// that belong to failed batches, are simply left out of the result.
        /// </summary>
        public async Task<IEnumerable<uint>> CheckPidSupport(IEnumerable<uint> pidAddresses)
        {
            bool useLd2 = ConnectedDeviceUsesLd2();

            int maxPidQuerySize = useLd2 ? 90 : 30;

            HashSet<uint> supportedPidAddress = new HashSet<uint>();

            // Only addresses below 0xffff are kept, so 0xffff itself is dropped too. Duplicates
            // are removed and the rest sorted, which makes the batches deterministic.
            var pidsToQuery = pidAddresses.Where(addr => addr < 0xffff).Distinct().OrderBy(y => y);

            //Lorsatix has a limit of how many pids can be checked at once.
            var queryBatches = pidsToQuery.Select((x, i) => new { Index = i, Value = x })
                    .GroupBy(x => x.Index / maxPidQuerySize)
                    .Select(x => x.Select(v => v.Value)).ToList();

            foreach (var batch in queryBatches)
            {
                XmlRpcContext query = null;

                // All remaining addresses are below 0xffff, so the low-16-bit key equals the
                // address. After Distinct, every key is unique and ToDictionary cannot hit a
                // duplicate key.
                var addressesByQueryString = batch.ToDictionary(x => PidAddressToQueryString(x));

                try
                {
                    var attr = new Dictionary<string, string>
                    {
                        { "pid_list", string.Join("", addressesByQueryString.Keys) },
                    };

                    if (useLd2)
                    {
                        // LD2 queries also send byte_size="4" and use_ld2="1".
                        attr["byte_size"] = $"{4}";
                        attr["use_ld2"] = "1";
                    }
                    query = await GenerallySpeaking("get_pid_supported", attr);
                }
                catch
                {
                    // Any exception in a batch is swallowed. That batch contributes no supported
                    // PIDs, and the remaining batches still run.
                    query = null;
                }

                if (query?.Success == true)
                {
                    // Each piece of the supported string from SplitStringByLength(4) is looked up
                    // by exact string match. Pieces that match no key in this batch are ignored.
                    string hex = ((query.XDoc?.XPathEvaluate("//get_pid_supported/@supported") as IEnumerable<object>)?.FirstOrDefault() as XAttribute)?.Value;

                    if (!string.IsNullOrWhiteSpace(hex))
                    {
                        foreach (var addrStr in hex.SplitStringByLength(4))
                        {
                            if (addressesByQueryString.TryGetValue(addrStr, out var addr))
                            {
                                supportedPidAddress.Add(addr);
                            }
                        }
                    }
                }

                // The last batch reports the total count instead of index times batch size,
                // because it may be shorter than maxPidQuerySize.
                var batchIndex = queryBatches.IndexOf(batch);
                var percentProgress = ((double)(batchIndex + 1) / (double)queryBatches.Count) * 100d;
                var args = new CheckPidSupportProgressEventArgs((batchIndex < queryBatches.Count - 1) ? (batchIndex + 1) * maxPidQuerySize : pidsToQuery.Count(), pidsToQuery.Count(), supportedPidAddress.Count, percentProgress);
                CheckPidSupportProgress?.Invoke(this, args);
            }

            return supportedPidAddress;
        }

        /// <summary>
        /// Refuses to start while a context is still set, including one whose stop was never
        /// confirmed. The returned observable only emits PID data messages whose StreamId matches
        /// this session's context.
        /// </summary>
        public IObservable<IDataMessage> StartStreamingPidData(IEnumerable<(uint pidAddress, byte pidSize)> pidAddressesAndSizes)
        {
            if (PidDataStreamingContext != null)
            {
                throw new Exception("Attempted to start streaming session when a session was already active");
            }

            // ConnectedDeviceUsesLd2 may block on the first ToolInfo read. Here that read runs on
            // a pool thread while the caller waits for the result.
            var useLd2 = Task.Run(() => ConnectedDeviceUsesLd2()).GetAwaiter().GetResult();

            PidDataStreamingContext = useLd2 ? StartStreamLd2(pidAddressesAndSizes) : StartStreamNonLd2(pidAddressesAndSizes);

            if (PidDataStreamingContext == null)
            {
                return null;
            }

            // The local copy keeps the filter bound to this session's context even after
            // StopStreamingPidData clears the property.
            var context = PidDataStreamingContext;

            // The observable has to be filtered, otherwise observers will see everything on the bus.
            return Protocol.Received
                    .OfType<IDataMessage>()
                    .Where(x => PidDataMessageIsValidForContext(x, context));
        }

        /// <summary>
        /// Null messages, messages that are not PID data, and a null context all give false, so
        /// only matching PID data reaches observers.
        /// </summary>
        private static bool PidDataMessageIsValidForContext(IDataMessage message, XmlRpcContext streamingContext)
        {
            if (message != null && message.IsPidDataMessage && streamingContext != null)
            {
                return message.StreamId == streamingContext.StreamId;
            }
            return false;
        }

        private XmlRpcContext StartStreamNonLd2(IEnumerable<(uint address, byte size)> pidAddressesAndSizes)
        {
            throw new NotImplementedException("Unable to stream data from non-LD2 device.");
        }

        /// <summary>
        /// Writes one pNN/sNN attribute pair per PID, where NN is the zero-based index in two-digit
        /// uppercase hex, followed by param_count in decimal. Two PIDs give p00, s00, p01, s01 and
        /// param_count="2", and the seventeenth PID is written as p10.
        /// </summary>
        private XmlRpcContext StartStreamLd2(IEnumerable<(uint address, byte size)> pidAddressesAndSizes)
        {
            var cmd = CommandBuilder.Start().AddQuery("ld2_stream_start");
            int i = 0;
            foreach (var p in pidAddressesAndSizes)
            {
                uint address = p.address;
                byte size = p.size;

                cmd.AddAttribute($"p{i:X2}", HexStringBuilder.Start().Long(address).End());
                cmd.AddAttribute($"s{i:X2}", HexStringBuilder.Start().Byte(size).End());
                i++;
            }
            cmd.AddAttribute("param_count", i.ToString());

            // IssueCommand does not wait for the stream to end. The context it returns is what
            // StopStreamingPidData later halts.
            return IssueCommand(cmd);
        }

        /// <summary>
        /// Sets HaltFlag on the running context, then polls DataStreamingHasBeenHalted every 50 ms.
        /// The loop counts nominal milliseconds up to 5000, so it waits at most 100 times. If the
        /// halt was never confirmed, it throws and leaves the context in place, so a new
        /// StartStreamingPidData call will throw as well.
        /// </summary>
        public void StopStreamingPidData()
        {
            if (PidDataStreamingContext == null)
            {
                return;
            }

            PidDataStreamingContext.HaltFlag = true;

            int writeCommandDelay = 50;
            int maxTime = 5000;
            for (int i = 0; !PidDataStreamingContext.DataStreamingHasBeenHalted && i < maxTime; i += writeCommandDelay)
            {
                Task.Delay(writeCommandDelay).Wait();
            }

            if (PidDataStreamingContext.DataStreamingHasBeenHalted)
            {
                if (!Task.Run(() => ConnectedDeviceUsesLd2()).GetAwaiter().GetResult())
                {
                    throw new NotImplementedException("Non-LD2 streaming is not currently supported. Unable to send bus commands needed to end streaming mode properly.");
                }
            }

            if (PidDataStreamingContext.DataStreamingHasBeenHalted)
            {
                // Clearing the context is what allows the next StartStreamingPidData call, and it
                // makes PidDataStreamingIsActive false.
                PidDataStreamingContext = null;
            }
            else
            {
                throw new Exception("Device stop-streaming command failed.");
            }
        }

        /// <summary>
        /// Lets through messages with no StreamId, or with the StreamId the context currently
        /// holds. Any other message is accepted only if its trimmed payload is well-formed, reports
        /// status="Success", and carries a seq equal to the context's current StreamId. In that
        /// case the context adopts the message's StreamId. For example, a context holding 7 that
        /// gets StreamId 12 with seq="7" switches to 12, and later messages with 12 pass directly.
        /// </summary>
        private bool MessageStreamPredicate(ProtocolMessage msg, XmlRpcContext context)
        {
            if (!(msg is LorsatixXmlRpcMessage message))
            {
                return false;
            }

            if (!message.StreamId.HasValue || message.StreamId == context.StreamId)
            {
                return true;
            }

            string xmlMessage = message.Payload;
            // A payload without the closing tag counts as not normalized here and is rejected
            // before any parsing.
            if (!TryNormalizeXmlMessage(ref xmlMessage))
            {
                return false;
            }

            if (IsWellFormedXml(xmlMessage))
            {
                XDocument document = XDocument.Parse(xmlMessage);

                string status = ((document?.XPathEvaluate("//pred_rpc_response/@status") as IEnumerable<object>)?.FirstOrDefault() as XAttribute)?.Value;

                if (status == "Success")
                {
                    string seqValue = ((document?.XPathEvaluate("/pred_rpc/@seq") as IEnumerable<object>)?.FirstOrDefault() as XAttribute)?.Value;

                    if (uint.TryParse(seqValue, out uint seq) && context.StreamId == seq)
                    {
                        context.StreamId = message.StreamId.GetValueOrDefault();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// This should be fixed at the data source. One way is to have the 
        /// device always send a '&lt;/prep_rpc_response&gt;&lt;/prep_rpc&gt;' with every response.
        /// </summary>
        private bool TryNormalizeXmlMessage(ref string xml)
        {
            bool changed = false;

            if (string.IsNullOrWhiteSpace(xml))
            {
                return changed;
            }

            const string closeRpcTag = XML_RPC_CLOSE_TAG;

            int index = -1;

            if ((index = xml.IndexOf(closeRpcTag)) != -1)
            {
                xml = xml.Substring(0, index + closeRpcTag.Length);
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Writes the text to a memory stream with StreamWriter's default encoding and reads every
        /// node with XmlReader. Any exception marks the text as not well-formed, so XDocument.Parse
        /// is reached only after this check passes.
        /// </summary>
        private bool IsWellFormedXml(string xml)
        {
            bool valid = true;
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(xml);
            writer.Flush();
            stream.Position = 0;
            try
            {
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    while (reader.Read()) { }
                }
            }
            catch (Exception)
            {
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// Reading ToolInfo can trigger and block on the first tool query. A part with no PartInfo
        /// entry counts as not LD2.
        /// </summary>
        private bool ConnectedDeviceUsesLd2()
        {
            PartInfo partInfo = VehicleIdent.LookupPartInfo(ToolInfo.Part);

            return partInfo?.eTransportBus == DataLogging.Lorsatix.Enums.TransportBus.LORSATIX_TRANSPORT_BUS_LD2;
        }

        //Given a vehicle info response xml fragment from a lorsatix device, translate that to a meaningful type.
        private LorsatixRpcResponse.VehicleInfo ParseVehicleResponseXml(XmlRpcContext response)
        {
            // Returns null when no get_vehicle_id element exists. Controllers and Calibrations are
            // assigned only when matching child elements are present, and EcuCount only when
            // ecu_count parses as an int.
            LorsatixRpcResponse.VehicleInfo parsedResult = null;
            //swing through this fragment.
            XElement vehicleInfoAttrs = response.XDoc.Descendants("get_vehicle_id").FirstOrDefault();

            if (vehicleInfoAttrs != null)
            {
                parsedResult = new LorsatixRpcResponse.VehicleInfo();
                parsedResult.TransportBus = vehicleInfoAttrs.Attribute("transport_bus")?.Value;
                parsedResult.Vin = vehicleInfoAttrs.Attribute("vin")?.Value;

                var keyOnValue = vehicleInfoAttrs.Attribute("key_on")?.Value.Trim() ?? "";

                // A missing or blank key_on counts as on. So key_on="0" gives false, while " 1 "
                // (trimmed) and an absent attribute both give true.
                parsedResult.KeyOn = (keyOnValue == "1" || keyOnValue == "");

                if (int.TryParse(vehicleInfoAttrs.Attribute("ecu_count")?.Value, out var ecuCount))
                {
                    parsedResult.EcuCount = ecuCount;
                }

                // Descendants also matches ctlr elements nested at any depth, not only direct
                // children.
                var controllers = vehicleInfoAttrs.Descendants("ctlr");

                if (controllers != null && controllers.Any())
                {
                    var controllerList = new List<Controller>();
                    parsedResult.Controllers = controllerList;
                    foreach (var controllerRaw in controllers)
                    {
                        var controller = new Controller
                        {
                            Name = controllerRaw.Attribute("name")?.Value
                        };

                        controllerList.Add(controller);

                        var calibrations = controllerRaw.Descendants("calibration");

                        if (calibrations != null && calibrations.Any())
                        {
                            var calibrationList = new List<Calibration>();
                            controller.Calibrations = calibrationList;

                            foreach (var calibrationRaw in calibrations)
                            {
                                var calibration = new Calibration
                                {
                                    Id = calibrationRaw.Attribute("id")?.Value,
                                    Name = calibrationRaw.Attribute("name")?.Value
                                };
                                calibrationList.Add(calibration);
                            }
                        }
                    }
                }
            }

            return parsedResult;
        }

        private ToolInfo ParseToolInfoResponseXml(XmlRpcContext response)
        {
            ToolInfo parsedResult = null;

            // Uses the first pred_version element anywhere in the response, and returns null if
            // there is none. Missing attributes leave the matching property null.
            XElement versionAttributes = response.XDoc.Descendants("pred_version").FirstOrDefault();

            if (versionAttributes != null)
            {
                // IsMarried is true unless the trimmed attribute is exactly "0". A missing
                // attribute gives null != "0", which is true.
                parsedResult = new ToolInfo {
                    Version = versionAttributes.Attribute("version")?.Value,
                    Type = versionAttributes.Attribute("type")?.Value,
                    Part = versionAttributes.Attribute("part")?.Value,
                    Name = versionAttributes.Attribute("name")?.Value,
                    Date = versionAttributes.Attribute("date")?.Value,
                    Protocol = versionAttributes.Attribute("protocol")?.Value,
                    Id = versionAttributes.Attribute("id")?.Value,
                    IsMarried = versionAttributes.Attribute("is_married")?.Value.Trim() != "0",
                    RpcXmlProtocol = versionAttributes.Attribute("rpc_xml_protocol")?.Value
                };
            }

            return parsedResult;
        }

        #region IDisposable Support

        private bool IsDisposed = false; // To detect redundant calls

        /// <summary>
        /// Only the first call does anything. With disposing true it tries to leave RPC mode and
        /// ignores any failure. Protocol is cleared either way, so later calls on this session that
        /// use Protocol will fail.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    try {
                        Task.Run(async () => await ExitRpcMode().ConfigureAwait(false)).GetAwaiter().GetResult();
                    } catch (Exception) { } //its ok. tried to leave gracefully.
                }

                //make sure we're not holding a refernce to the protocol after disposal.
                Protocol = null;

                IsDisposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support

        /// <summary>
        /// Keeps only the low 16 bits as four-digit uppercase hex with zero padding. For example,
        /// 0x0C gives "000C", which matches the form CheckPidSupport uses for pid_list and for
        /// looking up returned pieces.
        /// </summary>
        internal static string PidAddressToQueryString(uint address)
        {
            // ex input 0xff40abcd address => 0xabcd
            return (address & 0xffff).ToString("X4");
        }
    }
}
