namespace Templates
{
    using System.Xml.Serialization;

    /// <summary>
    /// A calibration template: the parameters of a controller's calibration (schema PowerCalTemplateR2.xsd).
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Template
    {
        /// <summary>
        /// The display format given to a parameter whose own is missing or not a number format.
        /// </summary>
        public static string DefaultDisplayFormat = "0.0000";

        public Parameters Parameters { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        /// <summary>
        /// The file the template was read from.
        /// </summary>
        [XmlIgnore]
        public string Path { get; set; }
    }
}
