/*
 * Looks up LinkedPidData entries for a parameter name and module.
 */
using Calibrations.CalibrationItems;

namespace Calibrations.Interfaces
{
    public interface ILinkedPidRepository
    {
        LinkedPidData[] GetPidLinks(string psParamName, string psModule);
    }
}
