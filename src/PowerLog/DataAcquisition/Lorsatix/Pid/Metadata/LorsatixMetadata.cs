/*
 * Holds descriptive data about a logged vehicle, its controllers and its calibrations as plain
 * settable properties attached to a PID's metadata. There is no logic, and nearly every value is
 * kept as a string, including flags and counts, so any parsing is left to the reader.
 * LorsatixPid.ControllerBusId falls back to the first entry of Controllers when its log parameter
 * has no bus id.
 */
using DataLogging.Lorsatix;

namespace DataAcquisition.Lorsatix.Pid.Metadata
{
    public class LorsatixMetadata : PidMetadata
    {
        public string PredVersion { get; set; }

        public string Id { get; set; }
        //Truck - PCM, PCM-MY19
        //Engine - NOX, MCP-13
        public string Type { get; set; }
        //hdd or spark
        public string Part { get; set; }

        public string Name { get; set; }
        public string Date { get; set; }
        //CAN or EDL
        public string Protocol { get; set; }
        public string BusXmlProtocol { get; set; }
        public string ToolOem { get; set; }
        public string TestPassed { get; set; }
        public string IsMarried { get; set; }

        public string RpcXmlProtocol { get; set; }
        public string GetVehicleCalId { get; set; }
        public string TransportLayer { get; set; }
        public string LowerLayer { get; set; }
        public string EcmSoftware { get; set; }
        public string VehSysCal { get; set; }
        public string FuelSysCal { get; set; }
        public string VehSpdSensCal { get; set; }
        public string EngDiagCal { get; set; }
        public string EngCal { get; set; }
        public string McpSoftware { get; set; }
        public string McpCal { get; set; }
        public string Vin { get; set; }
        public string KeyOn { get; set; }
        public string EcuCount { get; set; }
        public string TransportBus { get; set; }
        /// <summary>
        /// This may be null or empty. The ControllerBusId fallback uses null-conditional access, so
        /// either case yields a null bus id rather than an exception.
        /// </summary>
        public LorsatixLogController[] Controllers { get; set; }
        public string Notes { get; set; }

        public string Manufacturer { get; set; }
        public string Year { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string VehicleType { get; set; }
        public string VehicleSubType { get; set; }
        public string CalId { get; set; }
        public string VehiclePart { get; set; }
        /// <summary>
        /// This sits alongside Vin as a separate property, and nothing here keeps the two in sync.
        /// </summary>
        public string VehicleVin { get; set; }

    }
}
