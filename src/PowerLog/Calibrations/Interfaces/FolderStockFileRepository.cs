using Calibrations.Images;
using System.IO;
using System.Linq;

namespace Calibrations.Interfaces
{
    /// <summary>
    /// Finds the stock (fixed, ORI) file of a calibration image in the stock folder: the file named after the
    /// image's calibration id.
    /// The folder is the program's stock folder setting (the preference <c>OriDir</c>).
    /// </summary>
    public class FolderStockFileRepository : IStockFileRepository
    {
        private readonly string _folder;

        public FolderStockFileRepository(string folder)
        {
            _folder = folder;
        }

        public string GetStockFile(ICalibrationImage calibrationImage)
        {
            return Directory.EnumerateFiles(_folder, calibrationImage.CalibrationId + ".*").FirstOrDefault()
                ?? throw new FileNotFoundException("No stock file for " + calibrationImage.CalibrationId + " in " + _folder);
        }
    }
}
