/*
 * Contract for checking, parsing and loading templates by request, exposing the parser used to
 * read them.
 */
using Templates.Parsers;
using Templates.Requests;

namespace Templates.Interfaces
{
    public interface ITemplateRepository
    {
        Template GetTemplate(TemplateRequest request);
        IParseTemplate Parser { get; }
        bool TemplateExists(TemplateRequest request);
        bool CanParseTemplate(TemplateRequest request);

    }
}
