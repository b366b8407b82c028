/*
 * Read-only view of an item's state: dirty and changed-from-fixed flags, visibility, and its
 * tunable and fixed calibration items.
 */
using Calibrations.Interfaces;

namespace Ixravo.PowerCal.ViewModels.Interfaces
{
    public interface IBaseViewItem
    {
        bool IsDirty { get; }
        bool IsChangedFromFixed { get; }
        bool IsVisible { get; }
        ICalibrationItem TunableCalItem { get; }
        ICalibrationItem FixedCalItem { get; }
    }
}
