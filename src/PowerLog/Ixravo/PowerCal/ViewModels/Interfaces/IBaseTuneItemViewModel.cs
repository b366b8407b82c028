/*
 * Contract that every tune item view model meets. It pairs a tunable and a fixed calibration item,
 * tracks dirty and changed-from-fixed state, and exposes its CalibrationCommands. Its toggle
 * methods switch how the item is displayed.
 */
using Calibrations.Exceptions;
using Calibrations.Interfaces;
using Ixravo.PowerCal.ViewModels.Commands;
using Ixravo.PowerCal.ViewModels.Enums;
using System.Runtime.CompilerServices;
using Ixravo.PowerCal.ViewModels.Interfaces.Factory;

namespace Ixravo.PowerCal.ViewModels.Interfaces
{
    public interface IBaseTuneItemViewModel: ITreeViewableBaseItemViewModel, IBaseItemViewModel
    {
        ICalibrationItem FixedCalItem { get; }
        bool IsChangedFromFixed { get; }
        bool IsDirty { get; }
        bool HasFixedCalItemErrors { get; }
        bool IsEnabled { get; set; }
        ICalibrationItem TunableCalItem { get; }
        CalibrationCommands CalibrationCommands { get; }
        bool PropertyChangeNotificationSuspended { get; set; }
        event BaseTuneItemViewModel.TuneValueChangedEventHandler TuneValueChanged;
        /// <summary>
        /// Returns its outcome as a bool and passes a CalibrationItemException through the out
        /// parameter. A caller must check the return value to learn whether the new fixed item was
        /// accepted.
        /// </summary>
        bool UpdateFixedCalItem(ICalibrationItem newFixedCalItem, out CalibrationItemException error);
        void ScanForDifferences();
        void SetSavePoint();
        void Focused();
        void ToggleFixedTuned();
        void ToggleDiffMode();
        void TogglePercentageDiff();
        void ToggleTuneMode();
        void ToggleHeatMap();
    }
}
