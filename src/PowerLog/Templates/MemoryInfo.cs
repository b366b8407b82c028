namespace Templates
{
    using System.Xml.Serialization;

    /// <summary>
    /// Where a parameter's values lie in the calibration: the address (hex), the size of one value, and the
    /// bytes stepped over between values, if any.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class MemoryInfo
    {
        [XmlAttribute]
        public string Address { get; set; }

        [XmlIgnore]
        public long LongAddress => System.Convert.ToInt64(Address, 16);

        [XmlAttribute]
        public int DataTypeSize { get; set; }

        [XmlAttribute]
        public uint StepCount { get; set; }

        [XmlIgnore]
        public bool StepCountSpecified { get; set; }
    }
}
