/*
 * Extends a template repository so a request can be resolved to a path, that path's version
 * details read, and the template downloaded for a version.
 */
using Templates.Parsers;
using Templates.Requests;

namespace Templates.Interfaces
{
    public interface IServiceTemplateRepo : ITemplateRepository
    {
        string GetTemplatePath(TemplateRequest request);
        string DownloadTemplate(TemplateRequest pRequest, ITemplateVersion pVersionDetails);

        ITemplateVersion GetTemplateVersion(string psTemplatePath);
    }
}
