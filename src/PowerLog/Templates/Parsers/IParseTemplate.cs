/*
 * Turns a template file into a Template and reports its default file extension.
 */
using PowerCal.Interfaces.Templates;

namespace Templates.Parsers
{
    public interface IParseTemplate
    {
        Template Parse(ITemplateFile information);
        string DefaultExtension { get; }
    }
}
