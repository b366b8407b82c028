namespace Templates
{
    using System.Xml.Serialization;

    /// <summary>
    /// A map axis.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Normalizer
    {
        [XmlAttribute]
        public string Header { get; set; }
    }
}
