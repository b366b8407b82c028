// Stand-in for the Pritatia EFI SDK's CoreTypes, which the native datalog declarations (PritatiaDatalog.dll) name.
// Nothing calls those declarations, so no member is needed.
namespace Pritatia.Efi.Sdk
{
    public enum CoreTypes
    {
    }
}
