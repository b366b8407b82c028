/*
 * Smooths a time series by copying it into a SciChart XY data series, applying SciChart's spline
 * filter with the given interpolation factor, and pairing the resulting X and Y values back into
 * tuples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Model.Filters;

namespace Ixravo.PowerCal.ViewModels.StripChart
{
    public static class StripChartDataSmoothing
    {
        public static IEnumerable<(DateTime, double)> SplineInterpolate(IEnumerable<(DateTime, double)> data, int interpolationFactor)
        {
            var sourceDataSeries = new XyDataSeries<DateTime, double>();
            foreach(var (x,y) in data)
            {
                sourceDataSeries.Append(x, y);
            }
            var splineDataSeries = SciChart.Charting.Model.Filters.FilterExtensions.ToSpline(sourceDataSeries, interpolationFactor);
            var xValues = new List<DateTime>(splineDataSeries.XValues.Cast<DateTime>());
            var yValues = new List<double>(splineDataSeries.YValues.Cast<double>());
            // Zip stops at the shorter list; both lists are already filled, so the returned
            // sequence does not read the spline series again.
            return xValues.Zip(yValues, (x, y) => (x, y));
        }
    }
}
