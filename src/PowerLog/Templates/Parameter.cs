namespace Templates
{
    using System.Xml.Serialization;

    /// <summary>
    /// A template parameter that spans axes of values in the calibration's memory.
    /// </summary>
    [System.SerializableAttribute()]
    public abstract class Parameter
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string EngName { get; set; }

        public abstract bool AddressOverlaps(long otherAddress, int length);

        public abstract uint XAxisLength { get; }

        public abstract uint YAxisLength { get; }
    }
}
