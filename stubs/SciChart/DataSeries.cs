// Stand-in for SciChart's data series (SciChart WPF is not served here): an X/Y series that stores the points it is
// appended, with their metadata, and hands a suspend token to the surface it is drawn on.
using System;
using System.Collections.Generic;
using System.Linq;
using SciChart.Charting.Visuals;

namespace SciChart.Charting.Model.DataSeries
{
    public interface IPointMetadata
    {
        bool IsSelected { get; set; }
    }

    public interface IDataSeries
    {
        string SeriesName { get; set; }
        int Count { get; }
        IComparable YMax { get; }
        IComparable YMin { get; }
    }

    public class XyDataSeries<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        public string SeriesName { get; set; }
        public IComparable YMax => YValues.Count == 0 ? default(TY) : YValues.Max();
        public IComparable YMin => YValues.Count == 0 ? default(TY) : YValues.Min();

        public void Append(TX x, TY y, IPointMetadata metadata) => Append(new[] { x }, new[] { y }, new[] { metadata });

        private readonly object _lock = new object();

        public IList<TX> XValues { get; } = new List<TX>();
        public IList<TY> YValues { get; } = new List<TY>();
        public IList<IPointMetadata> Metadata { get; } = new List<IPointMetadata>();
        public int Count => XValues.Count;

        public ISciChartSurface ParentSurface { get; set; }

        public void Append(TX x, TY y) => Append(new[] { x }, new[] { y }, new IPointMetadata[] { null });

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y, IEnumerable<IPointMetadata> metadata)
        {
            var xs = x.ToList();
            var ys = y.ToList();
            var ms = metadata?.ToList() ?? new List<IPointMetadata>();
            if (xs.Count != ys.Count)
            {
                throw new InvalidOperationException("X and Y values differ in count");
            }
            lock (_lock)
            {
                for (int i = 0; i < xs.Count; i++)
                {
                    XValues.Add(xs[i]);
                    YValues.Add(ys[i]);
                    Metadata.Add(i < ms.Count ? ms[i] : null);
                }
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                XValues.Clear();
                YValues.Clear();
                Metadata.Clear();
            }
        }
    }
}

namespace SciChart.Charting.Visuals
{
    /// <summary>The surface a series draws on; updates are held while a suspend token is alive.</summary>
    public interface ISciChartSurface
    {
        IDisposable SuspendUpdates();
    }
}
