using System.IO;

namespace PowerCal.Interfaces.Templates
{
    /// <summary>
    /// A calibration template's content, handed to a template parser.
    /// </summary>
    public interface ITemplateFile
    {
        Stream Template { get; }
    }
}
