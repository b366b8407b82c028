/*
 * Carries a view model together with its tune and fixed calibration items as one settable object.
 */
using Calibrations.Interfaces;
using Ixravo.PowerCal.ViewModels.Interfaces;

namespace Ixravo.PowerCal.ViewModels.Factory
{
    public class NewTuneItemViewModelRequest
    {
        public IBaseTuneItemViewModel ViewModel { get; set; }
        public ICalibrationItem TuneItem { get; set; }
        public ICalibrationItem FixedItem { get; set; }
    }
}
