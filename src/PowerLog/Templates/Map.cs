namespace Templates
{
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Map : BinaryCalParameter
    {
        [XmlElement("Normalizer")]
        public Normalizer[] Normalizer { get; set; }
    }
}
