// Stand-in for SciChart's axes, ranges and renderable series (SciChart WPF is not served here): the members the
// project's view models set and read.
using System;
using System.Windows.Media;

namespace SciChart.Charting.Visuals.Axes
{
    public enum AutoRange { Auto, Once, Always, Never }

    public enum AxisAlignment { Default, Left, Right, Top, Bottom }

    public interface IAxis
    {
        string Id { get; set; }
        AutoRange AutoRange { get; set; }
        AxisAlignment AxisAlignment { get; set; }
        object AxisTitle { get; set; }
    }

    public class NumericAxis : IAxis
    {
        public string Id { get; set; }
        public AutoRange AutoRange { get; set; }
        public AxisAlignment AxisAlignment { get; set; }
        public object AxisTitle { get; set; }
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        Color Stroke { get; set; }
    }
}

namespace SciChart.Data.Model
{
    /// <summary>A time range; two ranges with the same ends are equal.</summary>
    public class TimeSpanRange : IEquatable<TimeSpanRange>
    {
        public TimeSpanRange(TimeSpan min, TimeSpan max)
        {
            Min = min;
            Max = max;
        }

        public TimeSpan Min { get; set; }
        public TimeSpan Max { get; set; }

        public bool Equals(TimeSpanRange other) => other is not null && Min == other.Min && Max == other.Max;
        public override bool Equals(object obj) => Equals(obj as TimeSpanRange);
        public override int GetHashCode() => HashCode.Combine(Min, Max);
        public static bool operator ==(TimeSpanRange a, TimeSpanRange b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(TimeSpanRange a, TimeSpanRange b) => !(a == b);
    }
}
