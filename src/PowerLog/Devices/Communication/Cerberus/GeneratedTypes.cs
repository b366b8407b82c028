// The data types of the Cerberus handheld's SOAP interface that svcutil generated beside BasicTypes.cs, ECU.cs and
// ECUParam.cs and that are not in the tree: the members the session and the adapters use, and empty types for the
// operations of vehicleInterface that nothing here calls.
using System.ServiceModel;
using System.Xml.Serialization;

namespace Devices.Communication.Cerberus
{
    [XmlType(Namespace = "urn:bt")]
    public class ToolInfo
    {
        public VehicleInfo CurrentVehicle { get; set; }
    }

    [XmlType(Namespace = "urn:bt")]
    public class VehicleInfo
    {
        public string VIN { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Year { get; set; }
        [XmlElement("ECU")]
        public ECUInfo[] ECU { get; set; }
    }

    [XmlType(Namespace = "urn:bt")]
    public class ECUInfo : ECUType
    {
        public string TunedCalid { get; set; }
        public string LastTuneWritten { get; set; }
        public string LastTuneType { get; set; }
        [XmlElement("SecondaryCalid")]
        public SecCalid[] SecondaryCalid { get; set; }
    }

    [XmlType(Namespace = "urn:bt")]
    public class SecCalid
    {
        public string Calid { get; set; }
        public string Description { get; set; }
    }

    [XmlType(Namespace = "urn:pid")]
    public class VehiclePids
    {
        public string VIN { get; set; }
        public string Year { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        [XmlElement("ECU")]
        public ECU[] ECU { get; set; }
        [XmlElement("Sensor")]
        public Sensor[] Sensor { get; set; }
    }

    [XmlType(Namespace = "urn:pid")]
    public class ECU : ECUType
    {
        public PidSupport PidSupport { get; set; }
    }

    [XmlType(Namespace = "urn:pid")]
    public class PidSupport
    {
        [XmlElement("Pid")]
        public Pid[] Pid { get; set; }
    }

    [XmlType(Namespace = "urn:pid")]
    public class Sensor
    {
        public SensorGroupEnumType Group { get; set; }
        [XmlElement("Pid")]
        public Pid[] Pid { get; set; }
    }

    [XmlType(Namespace = "urn:pid")]
    public enum SensorGroupEnumType { NONE, ANALOG, EAS }

    [XmlType(Namespace = "urn:pid")]
    public enum PidEnumType { NONE, PID, DMR }

    [XmlType(Namespace = "urn:pid")]
    public enum TickUnitEnumType { UNKNOWN }

    [MessageContract(WrapperName = "CheckPidSupport", WrapperNamespace = "urn:vehicle", IsWrapped = true)]
    public class CheckPidSupportRequest
    {
        [MessageBodyMember(Namespace = "urn:vehicle")]
        public VehiclePids VehiclePids;
    }

    [MessageContract(WrapperName = "CheckPidSupportResponse", WrapperNamespace = "urn:vehicle", IsWrapped = true)]
    public class CheckPidSupportResponse
    {
        [MessageBodyMember(Namespace = "urn:vehicle")]
        public VehiclePids VehiclePids;
    }

    [XmlType(Namespace = "urn:eas")]
    public class DeviceList
    {
        [XmlElement("Device")]
        public Device[] Device { get; set; }
    }

    [XmlType(Namespace = "urn:eas")]
    public class Device
    {
        public bool Configured { get; set; }
        public bool Connected { get; set; }
        public bool New { get; set; }
        public uint Serial { get; set; }
        [XmlElement("Pids")]
        public EASPid[] Pids { get; set; }
    }

    [XmlType(Namespace = "urn:eas")]
    public class EASPid
    {
        public DeviceStrings Strings { get; set; }
        [XmlElement("SensorMapping")]
        public MapPoint[] SensorMapping { get; set; }
        public ulong Id { get; set; }
        public EASEnumType Type { get; set; }
        public bool New { get; set; }
        public bool Configured { get; set; }
        public EASPullupType Pullup { get; set; }
        public uint MaxValueCount { get; set; }
        public string LastUpdate { get; set; }
        public string mapset { get; set; }
        public string InputType { get; set; }
        public string UnitType { get; set; }
        public string Format { get; set; }
        public float MinInput { get; set; }
        public float MaxInput { get; set; }
        public float Alert { get; set; }
        public uint AlertType { get; set; }
        public EASTurboTimerType TurboTimerType { get; set; }
        public float TurboTimerValue { get; set; }
        public EASMappingType MappingType { get; set; }
    }

    [XmlType(Namespace = "urn:eas")]
    public class DeviceStrings
    {
        public StringSet DefaultStrings { get; set; }
        public StringSet UserStrings { get; set; }
    }

    [XmlType(Namespace = "urn:eas")]
    public class StringSet
    {
        public string LongName { get; set; }
        public string ShortName { get; set; }
        public string Description { get; set; }
        public bool Valid { get; set; }
    }

    [XmlType(Namespace = "urn:eas")]
    public class MapPoint
    {
        public float Input { get; set; }
        public float Output { get; set; }
    }

    [XmlType(Namespace = "urn:eas")]
    public class MapSetList
    {
        [XmlElement("MapSet")]
        public MapSet[] MapSet { get; set; }
    }

    [XmlType(Namespace = "urn:eas")]
    public class MapSet
    {
        [XmlElement("SensorMapping")]
        public MapPoint[] SensorMapping { get; set; }
        [XmlElement("MapSet")]
        public string MapSet1 { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public EASPullupType Pullup { get; set; }
        public float Alert { get; set; }
        public uint AlertType { get; set; }
        public EASMappingType MappingType { get; set; }
    }

    [XmlType(Namespace = "urn:eas")]
    public enum EASPullupType { EASPullupNone, EASPullup1K, EASPullup10K }

    [XmlType(Namespace = "urn:eas")]
    public enum EASTurboTimerType { EASTurboTimerNone, EASTurboTimerTime, EASTurboTimerEGT }

    [MessageContract(WrapperName = "SaveLog", WrapperNamespace = "urn:vehicle", IsWrapped = true)]
    public class SaveLogRequest { [MessageBodyMember] public string FileName; }

    [MessageContract(WrapperName = "SaveLogResponse", WrapperNamespace = "urn:vehicle", IsWrapped = true)]
    public class SaveLogResponse { [MessageBodyMember] public int Status; }

    [MessageContract(WrapperName = "ExtOpStart", WrapperNamespace = "urn:vehicle", IsWrapped = true)]
    public class ExtOpStart { [MessageBodyMember] public string ID; }

    [MessageContract(WrapperName = "ExtOpRelease", WrapperNamespace = "urn:vehicle", IsWrapped = true)]
    public class ExtOpRelease { [MessageBodyMember] public string ID; }

    [MessageContract(WrapperName = "ImportTune", WrapperNamespace = "urn:vehicle", IsWrapped = true)]
    public class ImportTune { [MessageBodyMember] public string Tune; }

    [MessageContract(WrapperName = "ImportItf", WrapperNamespace = "urn:vehicle", IsWrapped = true)]
    public class ImportItf { [MessageBodyMember] public string Itf; }

    [MessageContract(WrapperName = "SetEmailAddress", WrapperNamespace = "urn:vehicle", IsWrapped = true)]
    public class SetEmailAddress { [MessageBodyMember] public string Address; }

    public enum RebootTypeEnum { NONE }
    public enum PidListTypeEnum { NONE }
    [XmlType(Namespace = "urn:tuning")] public enum TuneModeEnumType { NONE }
    [XmlType(Namespace = "urn:param")] public enum WidgetEnumType { NONE }
    [XmlType(Namespace = "urn:param")] public enum ParamEnumType { NONE }

    [XmlType(Namespace = "urn:bt")] public class DisplayECU : ECUType { }
    [XmlType(Namespace = "urn:param")] public class ECUParam : ECUType { }
    [XmlType(Namespace = "urn:param")] public class AdjustParam : ECUType { }
    [XmlType(Namespace = "urn:param")] public class SetParam : ECUType { }
    public class AllVehicleInfo { }
    public class AllCustomTune { }
    public class ExtOpType { }
    public class VehicleSupport { }
    public class VehicleTuneSelect { }
    public class VehicleTuneSelectResp { }
    public class VehicleRestoreRequest { }
    public class VehicleParam { }
    public class Widget { }
    public class VehicleDtc { }
    public class PidLists { }
    public class PidValueReset { }
    public class SetSensorQuickAdjust { }
    public class AllMarriedVIN { }
    public class ProtectedFunctionRequest { }
    public class ProtectedFunctionResponse { }
    public class DisplayVehicle { }
    public class ExtOpQuery { }
    public class ExtOpRequest { }
    public class DiagnosticFunctionStatus { }
    public class AuthCodeList { }
    public class Revisions { }
    public class ResetPidRequest { }
    public class PowerSwitchToggle { }
    public class TurboTimerDisable { }
    public class TurboTimerEGTList { }
    public class TurboTimerEGTSelect { }
    public class FileList { }
    public class PulsarInfo { }
    public class PulsarSettings { }
}
