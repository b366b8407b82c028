using Calibrations.Interfaces;
using Ixravo.Templates;
using PowerCal.Interfaces.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Templates;
using Templates.Parsers;
using Templates.Requests;

namespace Calibrations.Images
{
    /// <summary>
    /// The loader of binary calibration images (.bin). Its template is the override template when one is given,
    /// else the user template named after the calibration, else the one in the template folder (for a calibration
    /// id longer than five characters, the template of its first five characters first, as PCM templates are named).
    /// </summary>
    public class BinaryCalibrationImageLoader : CalibrationImageLoader
    {
        private readonly string _templateFolder;
        private readonly bool _isControllerBigEndian;

        public BinaryCalibrationImageLoader(ILinkedPidRepository pLinkedPidRepo, string templateFolder, bool isControllerBigEndian = true, CalibrationImageLoader next = null)
            : base(pLinkedPidRepo, next)
        {
            _templateFolder = templateFolder;
            _isControllerBigEndian = isControllerBigEndian;
        }

        protected override IEnumerable<string> SupportedTypes => new[] { ".bin" };

        public override bool IsSupported(string calibrationFilePath, string template)
        {
            return SupportedTypes.Contains(GetCalibrationType(calibrationFilePath), StringComparer.OrdinalIgnoreCase);
        }

        protected override string GetCalibrationType(string calibration) => Path.GetExtension(calibration);

        protected override ICalibrationImage LoadCalibrationImage(string calibrationFilePath)
        {
            return LoadCalibrationImage(calibrationFilePath, null, Enumerable.Empty<string>());
        }

        protected override ICalibrationImage LoadCalibrationImage(string calibrationFilePath, IEnumerable<string> userTemplates)
        {
            return LoadCalibrationImage(calibrationFilePath, null, userTemplates);
        }

        protected override ICalibrationImage LoadCalibrationImage(string calibrationFilePath, string overrideTemplate)
        {
            return LoadCalibrationImage(calibrationFilePath, overrideTemplate, Enumerable.Empty<string>());
        }

        protected override ICalibrationImage LoadCalibrationImage(string calibrationFilePath, string overrideTemplate, IEnumerable<string> userTemplates)
        {
            string calibrationId = Path.GetFileNameWithoutExtension(calibrationFilePath);
            string userTemplate = userTemplates?.FirstOrDefault(t => Path.GetFileNameWithoutExtension(t).Equals(calibrationId, StringComparison.OrdinalIgnoreCase)
                || (calibrationId.Length > 5 && Path.GetFileNameWithoutExtension(t).Equals(calibrationId.Substring(0, 5), StringComparison.OrdinalIgnoreCase)));
            var request = new TemplateRequest(calibrationId, CalibrationOem.PCM, overrideTemplate ?? userTemplate);
            Template template = new PowerCalTemplateRepository(_templateFolder, new XmlTemplateParser()).GetTemplate(request);
            return new BinaryCalibrationImage(calibrationFilePath, template, _isControllerBigEndian, linkedPidRepo, GetLinkedPids);
        }
    }
}
