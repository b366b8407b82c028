/*
 * Holds one XML-RPC call. Outgoing are the command text and an optional binary attachment;
 * incoming are the response XML, binary payload and status. XmlRpcIteratorBlock.Worker reads
 * Command and Binary and fills ReadStream and SeparatorIndex while receiving. It then overwrites
 * ResponseXml and Binary with the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Devices.Communication.Lorsatix.Protocol.Command;
using Devices.Communication.Lorsatix.Protocol.Message;
using Devices.Common.Toolkit;
using Common;
using Devices.Communication.PC;
using Devices.Common.Protocol;
using Devices.Common.Protocol.Command;
using Devices.Common.Protocol.Message;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Devices.Communication.Lorsatix.Toolkit
{
    public class XmlRpcContext : ToolkitResult
    {
        private string _Command;
        public string Command
        {
            get { return Throws(_Command); }
            set { _Command = value; }
        }

        public bool Success
        {
            get
            {
                if (Ex != null) return false;

                // False when an exception is recorded; otherwise true only when the first
                // pred_rpc_response status attribute equals Success, so a missing element or
                // attribute gives false.
                return ((XDoc?.XPathEvaluate(@"//pred_rpc_response/@status") as IEnumerable<object>)?
                        .FirstOrDefault() as XAttribute)?.Value == "Success";
            }
        }

        private string _ResponseXml;
        public string ResponseXml
        {
            get { return Throws(_ResponseXml); }
            set { _ResponseXml = value; }
        }

        private XDocument _XDocument;
        /// <summary>
        /// Parsed once and cached, so setting ResponseXml afterwards does not change XDoc.
        /// </summary>
        public XDocument XDoc => _XDocument ?? (_XDocument = XDocument.Parse(ResponseXml));

        public string ResponseStatus
        {
            get
            {
                return ((XDoc?.XPathEvaluate(@"//pred_rpc_response/@status") as IEnumerable<object>)?
                        .FirstOrDefault() as XAttribute)?.Value;
            }
        }

        /// <summary>
        /// Volatile so a value set on one thread is read fresh by another.
        /// </summary>
        private volatile bool _dataStreamingHasBeenHalted;
        public bool DataStreamingHasBeenHalted
        {
            get { return _dataStreamingHasBeenHalted; }
            set { _dataStreamingHasBeenHalted = value; }
        }

        private volatile bool _haltFlag;
        public bool HaltFlag
        {
            get { return _haltFlag; }
            set { _haltFlag = value; }
        }

        private byte[] _Binary;
        public byte[] Binary
        {
            get { return Throws(_Binary); }
            set { _Binary = value; }
        }

        /// <summary>
        /// A no-op default lets progress be reported without a null check.
        /// </summary>
        public Action<int> OnProgress { get; set; } = _ => { };
        /// <summary>
        /// A random value per instance, seeded from the clock; Worker substitutes it for {0} in the
        /// command.
        /// </summary>
        public uint StreamId { get; set; } = (uint)new Random((int)DateTime.Now.Ticks).Next();

        /// <summary>
        /// Filled while the reply is read: the raw reply bytes, and the index of the first zero
        /// byte, which stays -1 while none has been seen.
        /// </summary>
        internal MemoryStream ReadStream;
        internal int SeparatorIndex;
    }
}
