namespace Templates
{
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Parameters
    {
        [XmlElement("Scalar", typeof(Scalar))]
        [XmlElement("Map", typeof(Map))]
        [XmlElement("Function", typeof(Function))]
        public object[] Items { get; set; }
    }
}
