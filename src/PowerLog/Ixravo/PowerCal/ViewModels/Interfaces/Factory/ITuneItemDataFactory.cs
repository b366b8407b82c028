/*
 * Contract for a factory that builds tune item data from a tunable item, a fixed item and a module
 * type string. It keeps the results in a two-level, string-keyed registry that can be cleared and
 * later restored. The overload without TryReusing leaves the reuse choice to the implementation.
 */
using System.Collections.Generic;
using Calibrations.Interfaces;
using Ixravo.PowerCal.ViewModels.Interfaces;

namespace Ixravo.PowerCal.ViewModels.Interfaces.Factory
{
    public interface ITuneItemDataFactory
    {
        Dictionary<string, Dictionary<string, IBaseTuneItemData>> TuneDataRegistry { get; }
        void ClearRegistry();
        void RestoreRegistry(Dictionary<string,Dictionary<string,IBaseTuneItemData>> registry);
        IBaseTuneItemData New(ICalibrationItem tuneItem, ICalibrationItem fixedItem, string moduleType);
        IBaseTuneItemData New(ICalibrationItem tuneItem, ICalibrationItem fixedItem, string moduleType, bool TryReusing);
    }
}
