/*
 * Parses template files by XML-deserializing their content stream into a Template, with .xml as
 * the default extension.
 */
using System.Xml.Serialization;
using PowerCal.Interfaces.Templates;

namespace Templates.Parsers
{
    public class XmlTemplateParser : IParseTemplate
    {
        public string DefaultExtension => ".xml";

        public Template Parse(ITemplateFile information)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Template));
            // Reads from the stream's current position, and Deserialize throws
            // InvalidOperationException on malformed XML.
            return (Template)serializer.Deserialize(information.Template);
        }
    }
}
