// Stand-in for SciChart's 3-D data series and the tick and label providers of the map's surface mesh (SciChart WPF is
// not served here): the series stores its grid of values; the providers are overridden by the project's own.
using System;
using System.Collections.Generic;

namespace SciChart.Charting3D.Model
{
    /// <summary>A grid of values over X and Z, each column and row at the position its mapping gives.</summary>
    public class NonUniformGridDataSeries3D<T> : BaseGridDataSeries3D<double, T, double>
    {
        private readonly T[,] _values;
        private readonly Func<int, double> _xPositions;
        private readonly Func<int, double> _zPositions;

        public NonUniformGridDataSeries3D(int xSize, int zSize, Func<int, double> xPositions, Func<int, double> zPositions)
        {
            _values = new T[zSize, xSize];
            _xPositions = xPositions;
            _zPositions = zPositions;
        }

        public override int XSize => _values.GetLength(1);
        public override int ZSize => _values.GetLength(0);

        public override double GetX(int x) => _xPositions(x);
        public override double GetZ(int z) => _zPositions(z);

        public override T this[int z, int x]
        {
            get => _values[z, x];
            set => _values[z, x] = value;
        }
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    public interface IAxisParams
    {
    }
}

namespace SciChart.Charting.Numerics.TickProviders
{
    public class NumericTickProvider
    {
        public virtual IList<double> GetMajorTicks(SciChart.Charting.Visuals.Axes.IAxisParams axis) => new double[0];
    }
}

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    public class NumericLabelProvider
    {
        public virtual string FormatLabel(IComparable dataValue) => dataValue?.ToString();
        public virtual string FormatCursorLabel(IComparable dataValue) => dataValue?.ToString();
    }
}

namespace SciChart.Core.Extensions
{
    public static class DoubleExtensions
    {
        public static bool IsNaN(this double value) => double.IsNaN(value);
    }
}
