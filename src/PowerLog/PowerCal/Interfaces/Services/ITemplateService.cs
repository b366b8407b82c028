using System.IO;

namespace PowerCal.Interfaces.Services
{
    /// <summary>
    /// Fetches the latest calibration template when the local copy is out of date.
    /// </summary>
    public interface ITemplateService
    {
        Stream GetTemplate(string templateName, string localVersion, string localEncryptionVersion);
    }
}
