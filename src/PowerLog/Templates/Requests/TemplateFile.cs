/*
 * Bundles a template's content stream with its OEM, name, version and new encryption version, the
 * input a parser reads.
 */
using System.IO;
using PowerCal.Interfaces.Enums;
using PowerCal.Interfaces.Templates;

namespace Templates.Requests
{
    public class TemplateFile : ITemplateFile
    {
        public Stream Template { get; set; }
        public CalibrationOem Oem { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string NewEncryptVersion { get; set; }
    }
}
