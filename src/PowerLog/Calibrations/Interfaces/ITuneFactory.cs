/*
 * Builds a Tune from a calibration, with optional fixed-calibration and template overrides.
 */
namespace Calibrations.Interfaces
{
    public interface ITuneFactory
    {
        Tune Build(string calibration, string overrideFixedCalibration = null, string overrideTemplate = null);
    }
}
