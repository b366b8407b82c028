/*
 * Pairs a key column with a value column of doubles as plain settable arrays, with no check that
 * their lengths match.
 */
namespace Calibrations.Images
{
    public class FunctionValues
    {
        #region Properties

        public double[] ValueColumn { get; set; }

        public double[] KeyColumn { get; set; }

        #endregion Properties
    }
}
