/*
 * Returns a stock file, as a string, for a calibration image.
 */
using Calibrations.Images;

namespace Calibrations.Interfaces
{
    public interface IStockFileRepository
    {
        string GetStockFile(ICalibrationImage calibrationImage);
    }
}
