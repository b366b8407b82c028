/*
 * Builds a Tune from a tuned calibration file and a reference (fixed) calibration that is compared
 * with it. The tuned file is loaded first through the loader chain. The fixed file is then either
 * the override path or the stock file the repository returns for the tuned image, loaded with the
 * same override template. The two images are compared for unsupported modifications before each is
 * turned into a Calibration, and the results are packed into the returned Tune.
 */
using Calibrations.BinaryDiff;
using Calibrations.Images;
using Calibrations.Interfaces;
using System.Collections.Generic;

namespace Calibrations
{
    public class TuneFactory : ITuneFactory
    {
        public CalibrationImageLoader CalibrationImageLoader { get; }

        public IStockFileRepository StockFileRepository { get; }


        public TuneFactory(CalibrationImageLoader calibrationImageLoader, IStockFileRepository stockFileRepository)
        {
            CalibrationImageLoader = calibrationImageLoader;
            StockFileRepository = stockFileRepository;
        }

        public Tune Build(string calibration, string overrideFixedCalibration = null, string overrideTemplate = null)
        {
            // Throws UnsupportedCalibrationFileTypeException when no loader in the chain accepts
            // the file.
            ICalibrationImage calImage = CalibrationImageLoader.Load(calibration, overrideTemplate);

            ICalibrationImage fixedCalImage;
            // An empty override is treated like null, so the stock file is used.
            if (!string.IsNullOrEmpty(overrideFixedCalibration))
                fixedCalImage = CalibrationImageLoader.Load(overrideFixedCalibration, overrideTemplate);
            else
            {
                // The stock lookup is driven by the tuned image, so it must be loaded before this
                // step.
                string stockFilePath = StockFileRepository.GetStockFile(calImage);
                fixedCalImage = CalibrationImageLoader.Load(stockFilePath, overrideTemplate);
            }

            // Byte differences the tuned image has relative to the fixed one, as reported by the
            // image itself.
            IEnumerable<ByteDifference> unsuppported = calImage.FindUnsupportedModifications(fixedCalImage);

            Calibration fixedCal = fixedCalImage.LoadCalibration();
            Calibration tunedCal = calImage.LoadCalibration();

            // The tune's Name is the tuned image's calibration Id; Description and Notes stay
            // unset, and ModuleType follows from the tuned Calibration.
            return new Tune
            {
                Name = calImage.CalibrationId,
                FixedCalibration = fixedCal,
                Calibration = tunedCal,
                UnsupportedModifications = unsuppported,
            };
        }
    }
}
