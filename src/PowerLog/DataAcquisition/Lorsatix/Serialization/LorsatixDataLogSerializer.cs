/*
 * Turns a DaqBuffer of Lorsatix PIDs into an XML log document and saves it through
 * LorsatixSecureFile with compression on. Serialize groups each PID's sorted samples into one
 * parameters block per controller. It then fills the vehicle, version and identification sections
 * from the first PID's LorsatixMetadata, sets the counts, drops an empty inputs list, saves the
 * file and resets its state. LogData and ModuleParameters are instance state shared by the private
 * steps. Clear replaces LogData after each save, so a layout passed to SetPowerCalLayoutNode is
 * only written if it is set before that Serialize call.
 */
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Lorsatix.Pid.Metadata;
using DataAcquisition.Interfaces;
using DataAcquisition.Models;
using DataLogging.Common;
using DataLogging.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using NorvoRix.Security;

namespace DataAcquisition.Lorsatix.Serialization
{
    public class LorsatixDataLogSerializer : IDataLogSerializer
    {
        /// <summary>
        /// Extension and a file-dialog filter string in the "description|pattern" form.
        /// </summary>
        string _Extension = ".log";
        string _Filter = "Lorsatix Log (*.log;)|*.log;";
        /// <summary>
        /// Midnight of the first sample's day; every value's time attribute is written as
        /// milliseconds after it.
        /// </summary>
        DateTime _LogDate;

        /// <summary>
        /// Maps a controller key to the parameters block already added to LogData.Data.Parameters,
        /// so later PIDs on the same controller join that block instead of creating a new one.
        /// </summary>
        private Dictionary<string, Parameters> ModuleParameters
        { get; set; }

        private LorsatixDataLogXml LogData
        { get; set; }

        public string Extension => _Extension;

        public string Filter => _Filter;

        public LorsatixDataLogSerializer()
        {
            LogData = new LorsatixDataLogXml();
            ModuleParameters = new Dictionary<string, Parameters>();
        }

        public void Serialize(DaqBuffer buffer, string outPath)
        {
            // Replaces the data section on each call; the LogData constructor starts Inputs and
            // Parameters as empty lists.
            LogData.Data = new LogData
            {
                Version = "1.0",
                Abbrev = "1"
            };

            // Example: a first sample at 14:30:05.250 sets the date to that day's 00:00, so that
            // sample's time becomes 52205250 ms. An empty buffer falls back to today's date.
            _LogDate = (buffer.GetFirstDataSample()?.Timestamp ?? DateTime.Now).Date;

            // The loop casts every PID to LorsatixPid, so a buffer holding any other PID type
            // throws InvalidCastException; CanSerialize performs that check.
            foreach (LorsatixPid n in buffer.Pids)
            {
                var d = buffer.GetSortedDataSnapshot(n);
                // The controller key falls back from bus id to group name to module name to module
                // section. Example: with an empty bus id and group "ECM", the key and the module
                // attribute are both "ECM". Whitespace-only group names also fall back, but
                // whitespace-only module names and bus ids do not.
                var module = !string.IsNullOrEmpty(n.ModuleName) ? n.ModuleName : n.ModuleSection;
                var controllerGroup = !string.IsNullOrWhiteSpace(n.ControllerGroupName) ? n.ControllerGroupName : module;
                var controllerId = !string.IsNullOrEmpty(n.ControllerBusId) ? n.ControllerBusId : controllerGroup;

                if (ModuleParameters.TryGetValue(controllerId, out Parameters p))
                {
                    // LoadParameterData returns null for DMR PIDs, which are then left out of the
                    // block.
                    var param = LoadParameterData(d, n);
                    if (param != null)
                    {
                        p.Params.Add(param);
                    }
                }
                else
                {
                    // The block is created and registered even when the first PID's parameter is
                    // null, so a controller with only DMR PIDs yields a block with count 0.
                    var newP = new Parameters
                    {
                        Module = controllerGroup,
                        BusId = controllerId
                    };

                    var param = LoadParameterData(d, n);
                    if (param != null)
                    {
                        newP.Params.Add(param);
                    }
                    ModuleParameters.Add(controllerId, newP);
                    LogData.Data.Parameters.Add(newP);
                }
            }

            //Get some extra info off the first pid for assignment...
            var backupMetadata = buffer.Pids.FirstOrDefault()?.GetTypedMetadata<LorsatixMetadata>();

            // Only the first PID's metadata is used. When it is absent, the version, vehicle id
            // and vehicle identification sections stay null and XmlSerializer omits them.
            if (backupMetadata != null)
            {
                //get vehid
                CreateVehicleIdAndControllers(backupMetadata);

                // get predversion
                CreatePredVersion(backupMetadata);

                //get vehident;
                CreateVehicleIdent(backupMetadata);
            }

            // Runs whether or not metadata was found, so every block gets its count.
            SetParametersCount(backupMetadata);
            //Get rid of empty fields that cause invalid xml

            CleanUp();

            Save(outPath);
            // Resets state for the next call; this also discards any layout set through
            // SetPowerCalLayoutNode.
            Clear();

        }

        /// <summary>
        /// Returns true for a buffer with no PIDs, because All is true over an empty sequence.
        /// </summary>
        public bool CanSerialize(DaqBuffer buffer)
        {
            return buffer.Pids.All(pid => pid is LorsatixPid);
        }


        /// <summary>
        /// Builds one param element for a PID: the name, the address attribute that matches its
        /// read type, and one value per sample. Returns null for DMR PIDs.
        /// </summary>
        private Parameter LoadParameterData(DaqBuffer.Elem[] sortedData, LorsatixPid pid)
        {
            //Create parameter
            var p = new Parameter
            {
                Name = pid.Name,
                Acronym = pid.Acronym,
                Values = new Values
                {
                    Size = pid.Size.ToString(),
                    Count = sortedData.Count(),
                }
            };

            // The match ignores case because of ToUpper; a null ReadType falls to the default case
            // and is written as a plain pid address.
            switch (pid.ReadType?.ToUpper())
            {
                case "ANALOG":
                    // ParamAddr is written as hex and parsed back as unsigned, giving the same 32
                    // bits. The top 4 bits are then cleared and 0x40000000 is set, and the result
                    // is written in decimal. Example: address 5 gives 0x40000005, written as
                    // "1073741829". This case also adds an analog input entry.
                    p.AnalogInput = (0x40000000 | (Convert.ToUInt32((Convert.ToInt32(pid.ParamAddr)).ToString("X"), 16) & 0x0fffffff)).ToString();
                    p.Address = null;
                    CreateAnalogInput(pid);
                    break;
                case "PID":
                    p.Address = pid.ParamAddr.ToString();
                    break;
                case "DMR":
                    // Returning null makes Serialize skip the PID, so no dmr_address attribute is
                    // ever written here.
                    return null;
                case "SYNTH":
                    // Combines SerialNumber shifted left 32 bits with ParamAddr and writes the
                    // result in decimal.
                    p.CpidAddress = ((pid.SerialNumber) << 32 | pid.ParamAddr).ToString();
                    break;
                case "SENSOR":
                    p.SensorAddress = ((pid.SerialNumber) << 32 | pid.ParamAddr).ToString();
                    break;
                default:
                    p.Address = pid.ParamAddr.ToString();
                    break;
            }

            foreach (var pair in sortedData)
            {
                p.Values.ValuesList.Add(CreateValue(pair, pid));
            }

            // A PID with no samples still gets one placeholder value (time 0, data "0") with its
            // count set to 1, so the values element is never empty. The Console.WriteLine call
            // prints a blank line.
            if (p.Values.ValuesList.Count == 0)
            {
                Console.WriteLine();
                p.Values.ValuesList.Add(new Value { Time = 0, Data = "0" });
                p.Values.Count = 1;
            }

            return p;
        }

        /// <summary>
        /// Converts a stored engineering value back to its raw form with the PID's UnResolveValue,
        /// then writes it as hex or as a decimal, with a time in milliseconds.
        /// </summary>
        private Value CreateValue(DaqBuffer.Elem elem, LorsatixPid pid)
        {
            var value = new Value();
            var des = _LogDate;
            var d = pid.UnResolveValue(elem.Value);

            // This check is case-sensitive, unlike the switch in LoadParameterData, so a lowercase
            // "synth" or "sensor" takes the hex path. Matching types and null addresses are
            // written with six decimals.
            if (pid.ReadType == "SYNTH" || pid.ReadType == "SENSOR" || pid.ParamAddr == null)
            {
                value.Data = d.ToString("F6");
            }
            else
            {
                long bitdata;
                int hexcharlen;
                // Size selects the integer conversion and the hex width. Convert rounds to the
                // nearest integer, with ties to even, and throws OverflowException when the value
                // does not fit the chosen type.
                switch (pid.Size)
                {
                    case 1:
                        if (pid.Sign == 0)
                        {
                            bitdata = Convert.ToInt64(d);
                        }
                        else
                        {
                            bitdata = Convert.ToSByte(d);
                        }

                        hexcharlen = 2;
                        break;
                    case 2:

                        if (pid.Sign == 0)
                        {
                            bitdata = Convert.ToUInt16(d);
                        }
                        else
                        {
                            bitdata = Convert.ToInt16(d);
                        }

                        hexcharlen = 4;
                        break;
                    case 4:

                        if (pid.Sign == 0)
                        {
                            bitdata = Convert.ToInt64(d);
                        }
                        else
                        {
                            bitdata = Convert.ToInt32(d);
                        }

                        hexcharlen = 8;
                        break;

                    default:
                        bitdata = Convert.ToInt64(d);
                        hexcharlen = 8;
                        break;
                }

                // A negative value formats as 16 hex digits of 64-bit two's complement, and only
                // the last hexcharlen digits are kept. Example: size 2, signed, value -2 gives
                // "fffffffffffffffe", which becomes "0xfffe".
                if (bitdata < 0)
                {
                    var binstr = bitdata.ToString("x");
                    var selectlen = binstr.Length;
                    binstr = binstr.Remove(0, selectlen - hexcharlen);
                    value.Data = $"0x{binstr}";
                }
                else
                {
                    // Non-negative values are written in lowercase hex with no padding, for
                    // example 255 becomes "0xff".
                    value.Data = $"0x{bitdata:x}";
                }
            }

            // The milliseconds are cast to int, so the time is measured from midnight of the first
            // sample's day, not from the first sample.
            value.Time = (int)(elem.Timestamp - des).TotalMilliseconds;
            return value;
        }

        /// <summary>
        /// Adds an input entry to the log for an analog PID. The channel number is used as both
        /// Channel and Id, and the limits and units come from ScalarMetadata when the PID has it,
        /// which LorsatixAnalogPid adds in its constructor.
        /// </summary>
        private void CreateAnalogInput(LorsatixPid pid)
        {
            var input = new Input
            {
                Name = pid.Name,
                Channel = pid.Channel,
                Id = pid.Channel,
            };

            var scalarMetadata = pid.GetTypedMetadata<ScalarMetadata>();
            if (scalarMetadata != null)
            {
                input.High = scalarMetadata.MaximumValue;
                input.Low = scalarMetadata.MinimumValue;
                input.Units = scalarMetadata.PidSourceUnit;
            }

            LogData.Data.Inputs.Add(input);
        }

        /// <summary>
        /// Copies the vehicle and calibration fields from the metadata into the get_vehicle_id
        /// section; its Controllers list stays empty.
        /// </summary>
        private void CreateVehicleIdAndControllers(LorsatixMetadata metadata)
        {
            var vehid = new GetVehicleId
            {
                CalId = metadata.GetVehicleCalId,
                TransportLayer = metadata.TransportLayer,
                LowerLayer = metadata.LowerLayer,
                EcmSoftware = metadata.EcmSoftware,
                VehSysCal = metadata.VehSysCal,
                FuelSysCal = metadata.FuelSysCal,
                VehSpdSensCal = metadata.VehSpdSensCal,
                EngDiagCal = metadata.EngDiagCal,
                EngCal = metadata.EngCal,
                McpSoftware = metadata.McpSoftware,
                McpCal = metadata.McpCal,
                KeyOn = metadata.KeyOn,
                EcuCount = metadata.EcuCount,
                TransportBus = metadata.TransportBus,
                Vin = metadata.Vin
            };
            LogData.VehicleId = vehid;
        }

        /// <summary>
        /// Besides the version section, this also copies the metadata's notes into the log data.
        /// </summary>
        private void CreatePredVersion(LorsatixMetadata metadata)
        {
            var predversion = new PredVersion
            {
                Version = metadata.PredVersion,
                Id = metadata.Id,
                Type = metadata.Type,
                Part = metadata.Part,
                Name = metadata.Name,
                Date = metadata.Date,
                Protocol = metadata.Protocol,
                BusXmlProtocol = metadata.BusXmlProtocol,
                ToolOem = metadata.ToolOem,
                TestPassed = metadata.TestPassed,
                IsMarried = metadata.IsMarried,
                RpcXmlProtocol = metadata.RpcXmlProtocol
            };
            LogData.Version = predversion;
            LogData.Data.Notes = metadata.Notes;
        }

        private void CreateVehicleIdent(LorsatixMetadata metadata)
        {
            var vehID = new VehicleIdentification
            {
                Manufacturer = metadata.Manufacturer,
                Year = metadata.Year,
                Make = metadata.Make,
                Model = metadata.Model,
                Type = metadata.VehicleType,
                SubType = metadata.VehicleSubType,
                CalId = metadata.CalId,
                Part = metadata.VehiclePart,
                Vin = metadata.VehicleVin,

            };
            LogData.Data.VehicleId = vehID;
        }

        /// <summary>
        /// Sets each block's count attribute to the number of param entries it holds, including
        /// blocks that hold none.
        /// </summary>
        private void SetParametersCount(LorsatixMetadata metadata)
        {
            foreach (var par in ModuleParameters)
            {
                par.Value.Count = par.Value.Params.Count();
            }

        }

        private void CleanUp()
        {
            // Setting the list to null makes XmlSerializer leave out the analog_inputs element
            // entirely, instead of writing an empty one.
            if (LogData.Data.Inputs.Count == 0)
            {
                LogData.Data.Inputs = null;
            }
        }

        /// <summary>
        /// Serializes the whole document into memory first, then hands the bytes to
        /// LorsatixSecureFile with compression on. That class writes the file to outPath, and the
        /// using block disposes it afterwards.
        /// </summary>
        private void Save(string outPath)
        {

            byte[] output;
            using (var mem = new MemoryStream())
            {
                var xs = new XmlSerializer(typeof(LorsatixDataLogXml));

                xs.Serialize(mem, LogData);
                output = mem.ToArray();
            }

            var key = "ENCRYPTION_KEY_PLACEHOLDER";
            using (var file = new LorsatixSecureFile(Encoding.Default.GetBytes(key)))
            {
                file.Data = output;
                file.UsesCompression = true;
                file.Save(outPath);
            }
        }

        //Clear data...
        private void Clear()
        {
            LogData = new LorsatixDataLogXml();
            ModuleParameters.Clear();
        }

        /// <summary>
        /// Sets the layout on the current document only; it has to be called before Serialize,
        /// because Serialize replaces the document when it finishes.
        /// </summary>
        public void SetPowerCalLayoutNode(PowerCalLogLayout layout)
        {
            LogData.PcaLogLayout = layout;
        }
    }

    /// <summary>
    /// Root of the saved XML, written as log_document; members that are null are left out of the
    /// output.
    /// </summary>
    [Serializable, XmlRoot("log_document")]
    public class LorsatixDataLogXml
    {
        [XmlElement(ElementName = "pred_version")]
        public PredVersion Version { get; set; }

        [XmlElement(ElementName = "get_vehicle_id")]
        public GetVehicleId VehicleId { get; set; }

        [XmlElement(ElementName = "log_data")]
        public LogData Data { get; set; }

        [XmlElement(ElementName = "log_layout")]
        public LogLayout Layout { get; set; }

        [XmlElement(ElementName = "pcal_log_layout")]
        public PowerCalLogLayout PcaLogLayout { get; set; }
    }



    /// <summary>
    /// Vehicle and calibration data written as attributes. Controllers is written as repeated ctlr
    /// elements and starts out empty.
    /// </summary>
    [Serializable]
    public class GetVehicleId
    {

        [XmlAttribute(AttributeName = "calid")]
        public string CalId { get; set; }

        [XmlAttribute(AttributeName = "transport_layer")]
        public string TransportLayer { get; set; }

        [XmlAttribute(AttributeName = "lower_layer")]
        public string LowerLayer { get; set; }

        [XmlAttribute(AttributeName = "ecm_software")]
        public string EcmSoftware { get; set; }

        [XmlAttribute(AttributeName = "veh_sys_cal")]
        public string VehSysCal { get; set; }

        [XmlAttribute(AttributeName = "fuel_sys_cal")]
        public string FuelSysCal { get; set; }

        [XmlAttribute(AttributeName = "veh_spd_sens_cal")]
        public string VehSpdSensCal { get; set; }

        [XmlAttribute(AttributeName = "eng_diag_cal")]
        public string EngDiagCal { get; set; }

        [XmlAttribute(AttributeName = "eng_cal")]
        public string EngCal { get; set; }

        [XmlAttribute(AttributeName = "mcp_software")]
        public string McpSoftware { get; set; }

        [XmlAttribute(AttributeName = "mcp_cal")]
        public string McpCal { get; set; }

        [XmlAttribute(AttributeName = "key_on")]
        public string KeyOn { get; set; }

        [XmlAttribute(AttributeName = "ecu_count")]
        public string EcuCount { get; set; }

        [XmlAttribute(AttributeName = "transport_bus")]
        public string TransportBus { get; set; }

        [XmlAttribute(AttributeName = "vin")]
        public string Vin { get; set; }

        [XmlElement(ElementName = "ctlr")]
        public List<LogController> Controllers { get; set; }


        public GetVehicleId()
        {
            Controllers = new List<LogController>();
        }
    }



    /// <summary>
    /// Data section holding the version, notes, analog inputs, vehicle identification and one
    /// parameters element per controller.
    /// </summary>
    [Serializable]
    public class LogData
    {
        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; }

        [XmlAttribute(AttributeName = "abbrev")]
        public string Abbrev { get; set; }

        [XmlElement(ElementName = "notes")]
        public string Notes { get; set; }

        /// <summary>
        /// Written as an analog_inputs wrapper with input children; CleanUp sets the list to null
        /// when it is empty.
        /// </summary>
        [XmlArray("analog_inputs")]
        [XmlArrayItem("input", typeof(Input))]
        public List<Input> Inputs { get; set; }

        [XmlElement(ElementName = "vehicle_ident")]
        public VehicleIdentification VehicleId { get; set; }

        /// <summary>
        /// A list marked XmlElement has no wrapper, so each controller block is written as its own
        /// parameters element.
        /// </summary>
        [XmlElement(ElementName = "parameters")]

        public List<Parameters> Parameters { get; set; }



        public LogData()
        {
            Inputs = new List<Input>();
            Parameters = new List<Parameters>();
        }
    }

    public class VehicleIdentification
    {
        [XmlAttribute(AttributeName = "manufacturer")]
        public string Manufacturer { get; set; }

        [XmlAttribute(AttributeName = "year")]
        public string Year { get; set; }

        [XmlAttribute(AttributeName = "make")]
        public string Make { get; set; }

        [XmlAttribute(AttributeName = "model")]
        public string Model { get; set; }

        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }

        [XmlAttribute(AttributeName = "sub_type")]
        public string SubType { get; set; }

        [XmlAttribute(AttributeName = "cal_id")]
        public string CalId { get; set; }

        [XmlAttribute(AttributeName = "part")]
        public string Part { get; set; }

        [XmlAttribute(AttributeName = "vin")]
        public string Vin { get; set; }

    }

    /// <summary>
    /// One block per controller key. Count is set by SetParametersCount, and each Parameter in
    /// Params is written as a param element.
    /// </summary>
    public class Parameters
    {
        [XmlAttribute(AttributeName = "count")]
        public int Count { get; set; }

        [XmlAttribute(AttributeName = "module")]
        public string Module { get; set; }

        [XmlAttribute(AttributeName = "busid")]
        public string BusId { get; set; }

        [XmlElement(ElementName = "param")]
        public List<Parameter> Params { get; set; }

        public Parameters()
        {
            Params = new List<Parameter>();
        }
    }

    /// <summary>
    /// One logged PID. Address attributes that stay null are omitted, so normally only the
    /// attribute matching the PID's read type is written.
    /// </summary>
    public class Parameter
    {
        [XmlAttribute(AttributeName = "pid_address")]
        public string Address { get; set; }

        [XmlAttribute(AttributeName = "cpid_address")]
        public string CpidAddress { get; set; }

        [XmlAttribute(AttributeName = "dmr_address")]
        public string DmrAddress { get; set; }

        [XmlAttribute(AttributeName = "sensor_address")]
        public string SensorAddress { get; set; }

        [XmlAttribute(AttributeName = "color")]
        public string Color { get; set; }

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "acronym")]
        public string Acronym { get; set; }

        [XmlElement(ElementName = "threshold")]
        public Threshold Threshold { get; set; }

        [XmlElement(ElementName = "on")]
        public On On { get; set; }

        [XmlElement(ElementName = "off")]
        public Off Off { get; set; }

        [XmlElement(ElementName = "values")]
        public Values Values { get; set; }

        [XmlAttribute(AttributeName = "analog_input")]
        public string AnalogInput { get; set; }
    }


    public class Threshold
    {
        [XmlElement(ElementName = "minimum")]
        public Minimum Min { get; set; }

        [XmlElement(ElementName = "maximum")]
        public Maximum Max { get; set; }

    }

    public class Minimum
    {
        [XmlAttribute(AttributeName = "valid")]
        public string Valid { get; set; }

        /// <summary>
        /// A double attribute, so it is always written, even when it is 0.
        /// </summary>
        [XmlAttribute(AttributeName = "value")]
        public double Value { get; set; }

        [XmlAttribute(AttributeName = "color")]
        public string Text { get; set; }
    }

    public class Maximum
    {
        [XmlAttribute(AttributeName = "valid")]
        public string Valid { get; set; }

        [XmlAttribute(AttributeName = "value")]
        public double Value { get; set; }

        [XmlAttribute(AttributeName = "color")]
        public string Text { get; set; }

    }

    public class On
    {
        [XmlAttribute(AttributeName = "override")]
        public string Override { get; set; }

        [XmlAttribute(AttributeName = "color")]
        public string Color { get; set; }

        [XmlAttribute(AttributeName = "text")]
        public string Text { get; set; }

    }

    public class Off
    {
        [XmlAttribute(AttributeName = "override")]
        public string Override { get; set; }

        [XmlAttribute(AttributeName = "color")]
        public string Color { get; set; }

        [XmlAttribute(AttributeName = "text")]
        public string Text { get; set; }
    }

    /// <summary>
    /// Count holds the number of samples, or 1 when only the placeholder value was added. Size is
    /// the PID's size written as a string.
    /// </summary>
    public class Values
    {

        [XmlAttribute(AttributeName = "count")]
        public int Count { get; set; }

        [XmlAttribute(AttributeName = "size")]
        public string Size { get; set; }

        [XmlElement(ElementName = "value")]
        public List<Value> ValuesList { get; set; }

        public Values()
        {
            ValuesList = new List<Value>();
        }
    }

    /// <summary>
    /// One sample: time in milliseconds from midnight of the log day, and data as hex or a
    /// six-decimal string.
    /// </summary>
    public class Value
    {

        [XmlAttribute(AttributeName = "time")]
        public int Time { get; set; }

        [XmlAttribute(AttributeName = "data")]
        public string Data { get; set; }
    }

    public class LogLayout
    {
        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; }
    }
}
