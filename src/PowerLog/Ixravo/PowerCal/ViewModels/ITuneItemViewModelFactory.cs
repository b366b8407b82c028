/*
 * Contract for a factory that builds tune item view models, either from a tunable and an optional
 * fixed calibration item or from an existing view model. It keeps them in a registry keyed by two
 * strings. ClearRegistry and RestoreRegistry let a caller empty that registry and later put back a
 * dictionary of the same shape.
 */
using System.Collections.Generic;
using Calibrations.Interfaces;
using Ixravo.PowerCal.ViewModels.Interfaces;

namespace Ixravo.PowerCal.ViewModels
{
    public interface ITuneItemViewModelFactory
    {
        Dictionary<string, Dictionary<string, IBaseTuneItemViewModel>> TuneViewModelRegistry { get; }
        void ClearRegistry();
        void RestoreRegistry(Dictionary<string, Dictionary<string, IBaseTuneItemViewModel>> registry);
        /// <summary>
        /// The defaults are no fixed item, heat map enabled, and no attempt at reuse.
        /// </summary>
        IBaseTuneItemViewModel New(ICalibrationItem tuneItem, ICalibrationItem fixedItem = null, bool isHeatMapEnabled = true, bool tryReusing = false);
        IBaseTuneItemViewModel New(IBaseTuneItemViewModel viewModel);
    }
}
