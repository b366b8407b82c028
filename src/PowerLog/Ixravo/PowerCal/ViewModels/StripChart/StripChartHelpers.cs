using System;
using System.Globalization;

namespace Ixravo.PowerCal.ViewModels.StripChart
{
    public static class StripChartHelpers
    {
        /// <summary>
        /// Using the max y value, min y value, and max tick values, calculates a
        /// user friendly number of decimals. For example, if the tick interval is >= 5 don't use any decimals,
        /// if the tick interval is >= 1 use one decimal
        /// </summary>
        /// <param name="maxValue"></param>
        /// <param name="minValue"></param>
        /// <param name="maxAutoTicks"></param>
        /// <param name="maxNumDecimals"></param>
        /// <returns></returns>
        public static int CalculateUserFriendlyNumberOfDecimals(double maxValue, double minValue, int maxAutoTicks, int maxNumDecimals)
        {
            int numDecimals;

            var tickInterval = CalculateYAxisInterval(maxValue, minValue, maxAutoTicks);
            var numActualDecimals = GetNumberOfDecimals(tickInterval);

            if (numActualDecimals == 0)
            {
                return numActualDecimals;
            }

            if (tickInterval >= 5)
            {
                numDecimals = (int)0;
            }
            else if (tickInterval >= 1)
            {
                numDecimals = (int)1;
            }
            else
            {
                numDecimals = numActualDecimals;
            }

            if (numDecimals > maxNumDecimals)
            {
                numDecimals = maxNumDecimals;
            }
            return numDecimals;
        }

        /// <summary>
        /// Gets the Y axis interval for a given max y value, min y, and max ticks
        /// </summary>
        /// <param name="maxValue"></param>
        /// <param name="minValue"></param>
        /// <param name="maxAutoTicks"></param>
        /// <returns></returns>
        public static double CalculateYAxisInterval(double maxValue, double minValue, int maxAutoTicks)
        {
            if(maxAutoTicks <= 0)
            {
                return 0;
            }
            return System.Math.Abs(((maxValue - minValue) / maxAutoTicks));
        }

        /// <summary>
        /// Returns the number of decimals for a given double
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public static int GetNumberOfDecimals(double number)
        {
            var s = number.ToString("0.###################", CultureInfo.InvariantCulture);
            var i = s.IndexOf(".");
            if (i == -1)
            {
                return 0;
            }

            var d = s.Substring(i + 1).Length;
            return d;
        }
    }
}
