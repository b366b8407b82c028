using DataAcquisition.Lorsatix.Serialization;
using DataLogging.Common;
using NorvoRix.Security;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace DataLogging.Lorsatix
{
    public static class Enums
    {
        /// <summary>
        /// What a logged parameter holds: a value read by address, or an analog input.
        /// </summary>
        public enum ParameterType
        {
            Enumerated,
            Numeric,
            Packed,
            Scalar,
            Analog
        }

        /// <summary>
        /// The bus a Lorsatix tool talks to the vehicle on.
        /// </summary>
        public enum TransportBus
        {
            LORSATIX_TRANSPORT_BUS_STANDARD,
            LORSATIX_TRANSPORT_BUS_LD2,
        }
    }

    public static class ParamAddress
    {
        public const long AnalogFlag = 0x40000000;

        public static long AnalogIndexToAddress(int index)
        {
            return AnalogFlag | (index & 0x0fffffff);
        }
    }

    /// <summary>
    /// A controller (module) of the logged vehicle.
    /// </summary>
    public class LorsatixLogController
    {
        public string Name { get; }

        public string BusId { get; }

        public List<string> CalibrationIds { get; }

        public LorsatixLogController(string name, string busId, List<string> calibrationIds)
        {
            Name = name;
            BusId = busId;
            CalibrationIds = calibrationIds;
        }
    }

    /// <summary>
    /// One logged sample: milliseconds since midnight and the raw value as written (hex, or decimal with a point).
    /// </summary>
    public class LorsatixLogValue
    {
        public int TimeMs { get; set; }

        public string DataString { get; set; }
    }

    /// <summary>
    /// An analog input of the logging tool.
    /// </summary>
    public class LorsatixLogAnalogInput
    {
        public int Index { get; set; }

        public string Name { get; set; }

        public string Units { get; set; }

        public string Low { get; set; }

        public string High { get; set; }

        public string Channel { get; set; }
    }

    /// <summary>
    /// One logged parameter with its values.
    /// </summary>
    public class LorsatixLogParameter
    {
        public long? Address { get; set; }

        public long? SerialNumber { get; set; }

        public LorsatixLogController ControllerModule { get; set; }

        public Enums.ParameterType Type { get; set; }

        public long AnalogInput { get; set; }

        public int ValueSize { get; set; }

        public string Alias { get; set; }

        /// <summary>
        /// The logged name: a parameter without an address (one that came from a CSV log) is known by it.
        /// </summary>
        public string Name { get; set; }

        public LorsatixLogValue[] Values { get; set; }
    }

    /// <summary>
    /// Reads a Lorsatix data log (.log): the log_document XML that LorsatixDataLogSerializer writes, in its secure file.
    /// </summary>
    public class LorsatixDataLogFile
    {
        private const string Key = "ENCRYPTION_KEY_PLACEHOLDER";

        public LorsatixLogParameter[] Parameters { get; private set; }
        public LorsatixLogAnalogInput[] AnalogInputs { get; private set; }
        public LorsatixLogController[] Controllers { get; private set; }

        public string PredVersion { get; private set; }
        public string Id { get; private set; }
        public string Type { get; private set; }
        public string Part { get; private set; }
        public string Name { get; private set; }
        public string Date { get; private set; }
        public string Protocol { get; private set; }
        public string BusXmlProtocol { get; private set; }
        public string ToolOem { get; private set; }
        public string TestPassed { get; private set; }
        public string IsMarried { get; private set; }
        public string RpcXmlProtocol { get; private set; }

        public string GetVehicleCalId { get; private set; }
        public string TransportLayer { get; private set; }
        public string LowerLayer { get; private set; }
        public string EcmSoftware { get; private set; }
        public string VehSysCal { get; private set; }
        public string FuelSysCal { get; private set; }
        public string VehSpdSensCal { get; private set; }
        public string EngDiagCal { get; private set; }
        public string EngCal { get; private set; }
        public string McpSoftware { get; private set; }
        public string McpCal { get; private set; }
        public string Vin { get; private set; }
        public string KeyOn { get; private set; }
        public string EcuCount { get; private set; }
        public string TransportBus { get; private set; }

        public string Notes { get; private set; }
        public string Manufacturer { get; private set; }
        public string Year { get; private set; }
        public string Make { get; private set; }
        public string Model { get; private set; }
        public string VehicleType { get; private set; }
        public string VehicleSubType { get; private set; }
        public string CalId { get; private set; }
        public string VehiclePart { get; private set; }
        public string VehicleVin { get; private set; }

        public PowerCalLogLayout LogLayout { get; private set; }

        public void Open(string path)
        {
            LorsatixDataLogXml document;
            using (var file = new LorsatixSecureFile(Encoding.Default.GetBytes(Key)))
            {
                file.Open(path);
                document = (LorsatixDataLogXml)new XmlSerializer(typeof(LorsatixDataLogXml)).Deserialize(new MemoryStream(file.Data));
            }

            LogLayout = document.PcaLogLayout;
            var version = document.Version ?? new PredVersion();
            PredVersion = version.Version;
            Id = version.Id;
            Type = version.Type;
            Part = version.Part;
            Name = version.Name;
            Date = version.Date;
            Protocol = version.Protocol;
            BusXmlProtocol = version.BusXmlProtocol;
            ToolOem = version.ToolOem;
            TestPassed = version.TestPassed;
            IsMarried = version.IsMarried;
            RpcXmlProtocol = version.RpcXmlProtocol;

            var vehicleId = document.VehicleId ?? new GetVehicleId();
            GetVehicleCalId = vehicleId.CalId;
            TransportLayer = vehicleId.TransportLayer;
            LowerLayer = vehicleId.LowerLayer;
            EcmSoftware = vehicleId.EcmSoftware;
            VehSysCal = vehicleId.VehSysCal;
            FuelSysCal = vehicleId.FuelSysCal;
            VehSpdSensCal = vehicleId.VehSpdSensCal;
            EngDiagCal = vehicleId.EngDiagCal;
            EngCal = vehicleId.EngCal;
            McpSoftware = vehicleId.McpSoftware;
            McpCal = vehicleId.McpCal;
            Vin = vehicleId.Vin;
            KeyOn = vehicleId.KeyOn;
            EcuCount = vehicleId.EcuCount;
            TransportBus = vehicleId.TransportBus;

            var data = document.Data ?? new LogData();
            Notes = data.Notes;
            var ident = data.VehicleId ?? new VehicleIdentification();
            Manufacturer = ident.Manufacturer;
            Year = ident.Year;
            Make = ident.Make;
            Model = ident.Model;
            VehicleType = ident.Type;
            VehicleSubType = ident.SubType;
            CalId = ident.CalId;
            VehiclePart = ident.Part;
            VehicleVin = ident.Vin;

            AnalogInputs = (data.Inputs ?? new List<Input>()).Select(i => new LorsatixLogAnalogInput
            {
                Index = int.TryParse(i.Id, out var index) ? index : 0,
                Name = i.Name,
                Units = i.Units,
                Low = i.Low.ToString(),
                High = i.High.ToString(),
                Channel = i.Channel
            }).ToArray();

            var controllers = new List<LorsatixLogController>();
            var parameters = new List<LorsatixLogParameter>();
            foreach (var module in data.Parameters)
            {
                var controller = new LorsatixLogController(module.Module, module.BusId, new List<string>());
                controllers.Add(controller);
                parameters.AddRange(module.Params.Where(p => p != null).Select(p => ReadParameter(p, controller)).Where(p => p != null));
            }
            Controllers = controllers.ToArray();
            Parameters = parameters.ToArray();
        }

        private static LorsatixLogParameter ReadParameter(Parameter parameter, LorsatixLogController controller)
        {
            var logParameter = new LorsatixLogParameter
            {
                ControllerModule = controller,
                Type = Enums.ParameterType.Numeric,
                ValueSize = int.TryParse(parameter.Values?.Size, out var size) ? size : 0,
                Values = parameter.Values?.ValuesList.Select(v => new LorsatixLogValue { TimeMs = v.Time, DataString = v.Data }).ToArray()
            };
            var serialAddress = parameter.CpidAddress ?? parameter.SensorAddress;
            if (parameter.AnalogInput != null)
            {
                logParameter.Type = Enums.ParameterType.Analog;
                logParameter.AnalogInput = long.Parse(parameter.AnalogInput);
                logParameter.Address = logParameter.AnalogInput;
            }
            else if (serialAddress != null)
            {
                var address = long.Parse(serialAddress);
                logParameter.SerialNumber = address >> 32;
                logParameter.Address = address & 0xffffffff;
            }
            else if (!string.IsNullOrEmpty(parameter.Address))
            {
                logParameter.Address = long.Parse(parameter.Address);
            }
            else if (parameter.Address != null)
            {
                logParameter.Name = parameter.Name;
            }
            else
            {
                return null;
            }
            return logParameter;
        }
    }
}
