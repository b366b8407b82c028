using Calibrations.BinaryDiff;
using System.Collections.Generic;

namespace Calibrations
{
    /// <summary>
    /// Result of TuneFactory.Build. ModuleType follows the tuned Calibration and is null until one
    /// is set.
    /// </summary>
    public class Tune
    {
        #region Properties

        /// <summary>
        /// type of controller
        /// </summary>
        public string ModuleType => Calibration?.ModuleType;

        /// <summary>
        /// name of tune
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// long text description of the tune
        /// </summary>
        public virtual string Description { get; set; }

        public virtual Calibration Calibration { get; set; }

        /// <summary>
        /// Baseline the tuned calibration is compared against: an override file or the stock file.
        /// </summary>
        public virtual Calibration FixedCalibration { get; set; }

        /// <summary>
        /// Differences found by FindUnsupportedModifications between the tuned and fixed images.
        /// </summary>
        public IEnumerable<ByteDifference> UnsupportedModifications { get; set; }

        public virtual IEnumerable<string> Notes { get; set; }

        #endregion Properties
    }
}
