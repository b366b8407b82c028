/*
 * Reports the template version and encryption version of a stored template.
 */
namespace Templates.Interfaces
{
    public interface ITemplateVersion
    {
        string TemplateVersion { get; }
        string EncryptionVersion { get; }
    }
}
