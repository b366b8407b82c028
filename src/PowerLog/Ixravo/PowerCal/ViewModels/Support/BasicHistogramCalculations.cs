/*
 * Computes simple statistics over a sequence of doubles. Each method returns NaN instead of
 * throwing when the sequence is null or empty, so callers get one uniform result for no data.
 */
using System.Linq;
using System.Collections.Generic;

namespace Ixravo.PowerCal.ViewModels.Support
{
    public static class BasicHistogramCalculations
    {
        /// <summary>
        /// The count comes back as a double so all five methods share one return type; zero items
        /// give NaN, not 0.
        /// </summary>
        public static double CalculateCount(IEnumerable<double> pValues)
        {
            if (pValues == null)
            {
                return double.NaN;
            }

            int lCount = pValues.Count();

            if (lCount < 1)
            {
                return double.NaN;
            }

            return lCount;
        }

        public static double CalculateLastValue(IEnumerable<double> pValues)
        {
            if (pValues == null || pValues.Count() == 0)
            {
                return double.NaN;
            }

            return pValues.Last();
        }

        /// <summary>
        /// Enumerable.Min, Max and Average throw on an empty sequence, and the Count() guard avoids
        /// that at the cost of enumerating twice. Example: {2, 5, 3} gives min 2, max 5, average
        /// 3.33 and last 3.
        /// </summary>
        public static double CalculateMin(IEnumerable<double> pValues)
        {
            if (pValues == null || pValues.Count() == 0)
            {
                return double.NaN;
            }

            return pValues.Min();
        }

        public static double CalculateMax(IEnumerable<double> pValues)
        {
            if (pValues == null || pValues.Count() == 0)
            {
                return double.NaN;
            }

            return pValues.Max();
        }

        public static double CalculateAverage(IEnumerable<double> pValues)
        {
            if (pValues == null || pValues.Count() == 0)
            {
                return double.NaN;
            }

            return pValues.Average();
        }
    }
}
