/*
 * Identifies a template by name and OEM, optionally with an explicit file path.
 */
using PowerCal.Interfaces.Enums;

namespace Templates.Requests
{
    public class TemplateRequest
    {
        /// <summary>
        /// Stays null when the two-argument constructor is used, unless it is set afterwards.
        /// </summary>
        public string OverrideTemplateFilepath { get; set; }
        public string TemplateName { get; set; }
        public CalibrationOem Oem { get; set; }

        public TemplateRequest(string templateName, CalibrationOem oem)
        {
            TemplateName = templateName;
            Oem = oem;
        }

        public TemplateRequest(string templateName, CalibrationOem oem, string overrideTemplateFilepath)
        {
            TemplateName = templateName;
            Oem = oem;
            OverrideTemplateFilepath = overrideTemplateFilepath;
        }
    }
}
