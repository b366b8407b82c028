// Stand-in for the Pritatia EFI SDK's StringIds, which the native datalog declarations (PritatiaDatalog.dll) name.
// Nothing calls those declarations, so no member is needed.
namespace Pritatia.Efi.Datalog
{
    public enum StringIds
    {
    }
}
