/*
 * Lists the four ways a calibration value is shown: tune, fixed, difference, or percentage
 * changed.
 */
namespace Ixravo.PowerCal.ViewModels.Enums
{
    public enum CalibrationDisplayMode
    {
        Tune = 0,
        Fixed = 1,
        Diff = 2,
        PercentageChanged = 3,
    }
}
