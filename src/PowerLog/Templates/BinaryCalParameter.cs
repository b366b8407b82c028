namespace Templates
{
    using System.Xml.Serialization;

    /// <summary>
    /// The members that a scalar and a map template parameter share.
    /// </summary>
    [System.SerializableAttribute()]
    public abstract class BinaryCalParameter : Templates.Interfaces.IHasBinaryCalInfo
    {
        public string Comment { get; set; }

        public Groups Groups { get; set; }

        public Permissions Permissions { get; set; }

        public MemoryInfo MemoryInfo { get; set; }

        public Formulas Formulas { get; set; }

        public Configuration Configuration { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string EngName { get; set; }
    }
}
