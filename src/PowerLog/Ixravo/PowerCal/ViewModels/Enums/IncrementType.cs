/*
 * Distinguishes a minor step (0) from a major step (1).
 */
namespace Ixravo.PowerCal.ViewModels.Enums
{
    public enum IncrementType
    {
        Minor = 0,
        Major = 1,
    }
}
