using System.Xml.Serialization;

namespace DataAcquisition.Lorsatix.Serialization
{
    public class PredVersion
    {
        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; }

        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }

        [XmlAttribute(AttributeName = "part")]
        public string Part { get; set; }

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "date")]
        public string Date { get; set; }

        [XmlAttribute(AttributeName = "protocol")]
        public string Protocol { get; set; }

        [XmlAttribute(AttributeName = "bus_xml_protocol")]
        public string BusXmlProtocol { get; set; }

        [XmlAttribute(AttributeName = "tool_oem")]
        public string ToolOem { get; set; }

        [XmlAttribute(AttributeName = "test_passed")]
        public string TestPassed { get; set; }

        [XmlAttribute(AttributeName = "is_married")]
        public string IsMarried { get; set; }

        [XmlAttribute(AttributeName = "rpc_xml_protocol")]
        public string RpcXmlProtocol { get; set; }
    }

    public class Input
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "channel")]
        public string Channel { get; set; }

        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

        [XmlAttribute(AttributeName = "high")]
        public double High { get; set; }

        [XmlAttribute(AttributeName = "low")]
        public double Low { get; set; }

        [XmlAttribute(AttributeName = "units")]
        public string Units { get; set; }
    }

    public class LogController
    {
    }
}
