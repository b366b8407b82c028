// Stand-in for SciChart's data-series filters (SciChart WPF is not served here): a natural cubic spline through the
// points of a series, with the given number of points on each span between two source points.
using System;
using System.Collections.Generic;
using SciChart.Charting.Model.DataSeries;

namespace SciChart.Charting.Model.Filters
{
    public static class FilterExtensions
    {
        public static XyDataSeries<TX, TY> ToSpline<TX, TY>(this XyDataSeries<TX, TY> source, int interpolationPoints)
            where TX : IComparable
            where TY : IComparable
        {
            int n = source.Count;
            var x = new double[n];
            var y = new double[n];
            for (int i = 0; i < n; i++)
            {
                x[i] = Offset(source.XValues[i], source.XValues[0]);
                y[i] = Offset(source.YValues[i], default(TY));
            }

            var result = new XyDataSeries<TX, TY>();
            if (n < 3 || interpolationPoints < 1)
            {
                result.Append(source.XValues, source.YValues, null);
                return result;
            }

            // Second derivatives of the natural spline (zero at both ends), by the tridiagonal algorithm.
            var m = new double[n];
            var c = new double[n];
            for (int i = 1; i < n - 1; i++)
            {
                double h0 = x[i] - x[i - 1], h1 = x[i + 1] - x[i];
                double d = 2 * (h0 + h1) - h0 * c[i - 1];
                c[i] = h1 / d;
                m[i] = (6 * ((y[i + 1] - y[i]) / h1 - (y[i] - y[i - 1]) / h0) - h0 * m[i - 1]) / d;
            }
            for (int i = n - 2; i > 0; i--)
            {
                m[i] -= c[i] * m[i + 1];
            }

            var xs = new List<TX>();
            var ys = new List<TY>();
            for (int i = 0; i < n - 1; i++)
            {
                double h = x[i + 1] - x[i];
                for (int k = 0; k < interpolationPoints; k++)
                {
                    double t = (double)k / interpolationPoints, a = 1 - t, b = t;
                    double value = a * y[i] + b * y[i + 1] + ((a * a * a - a) * m[i] + (b * b * b - b) * m[i + 1]) * h * h / 6;
                    xs.Add(FromOffset(x[i] + t * h, source.XValues[0]));
                    ys.Add(FromOffset(value, default(TY)));
                }
            }
            xs.Add(source.XValues[n - 1]);
            ys.Add(source.YValues[n - 1]);
            result.Append(xs, ys, null);
            return result;
        }

        // Values are taken as offsets from the first X (or from zero), so that times keep their precision.
        private static double Offset(object value, object origin) => value switch
        {
            DateTime time => (time - (DateTime)origin).Ticks,
            TimeSpan span => (span - (TimeSpan)origin).Ticks,
            _ => Convert.ToDouble(value) - Convert.ToDouble(origin ?? 0)
        };

        private static T FromOffset<T>(double value, T origin) => origin switch
        {
            DateTime time => (T)(object)time.AddTicks((long)System.Math.Round(value)),
            TimeSpan span => (T)(object)(span + TimeSpan.FromTicks((long)System.Math.Round(value))),
            _ => (T)Convert.ChangeType(value + Convert.ToDouble(origin ?? (object)0), typeof(T))
        };
    }
}
