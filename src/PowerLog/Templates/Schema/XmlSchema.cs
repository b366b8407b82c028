/*
 * Builds the schema set that templates are validated against, from a schema file named by a
 * relative path.
 */
using System.Xml.Schema;

namespace Templates.Schema
{
    public class XmlSchema
    {
        private static readonly string SchemaFilePath = "PowerCalTemplateR2.xsd";
        public static XmlSchemaSet GetSchemaSet()
        {
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            // The empty namespace argument is passed as the target namespace, and the relative
            // path is resolved against the current directory when the schema is read.
            schemaSet.Add("", SchemaFilePath);
            return schemaSet;
        }
    }
}
