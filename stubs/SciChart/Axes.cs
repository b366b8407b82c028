// Stand-in for SciChart's axes, ranges and renderable series (SciChart WPF is not served here): the members the
// project's view models and strip chart set and read. The numeric axis is a plain object (view models make one), the
// time axis a WPF element (the strip chart binds its range); neither draws.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Core.Extensions;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    public enum AutoRange { Auto, Once, Always, Never }

    public enum AxisAlignment { Default, Left, Right, Top, Bottom }

    public interface IAxis
    {
        string Id { get; set; }
        AutoRange AutoRange { get; set; }
        AxisAlignment AxisAlignment { get; set; }
        string AxisTitle { get; set; }
        IRange VisibleRange { get; set; }
        bool AutoTicks { get; set; }
        bool IsPrimaryAxis { get; set; }
        IComparable MajorDelta { get; set; }
        IComparable MinorDelta { get; set; }
        int MaxAutoTicks { get; set; }
        int MinorsPerMajor { get; set; }
        string TextFormatting { get; set; }
    }

    public class NumericAxis : IAxis
    {
        public string Id { get; set; }
        public AutoRange AutoRange { get; set; }
        public AxisAlignment AxisAlignment { get; set; }
        public string AxisTitle { get; set; }
        [TypeConverter(typeof(DoubleRangeConverter))]
        public IRange VisibleRange { get; set; } = new DoubleRange(0, 10);
        public bool AutoTicks { get; set; } = true;
        public bool IsPrimaryAxis { get; set; }
        public IComparable MajorDelta { get; set; }
        public IComparable MinorDelta { get; set; }
        public int MaxAutoTicks { get; set; } = 10;
        public int MinorsPerMajor { get; set; } = 5;
        public string TextFormatting { get; set; }
        public Brush TickTextBrush { get; set; }
    }

    /// <summary>What lies under a point of an axis.</summary>
    public class AxisInfo
    {
        public IComparable DataValue { get; set; }
    }

    /// <summary>The time axis of a surface: its visible range is bindable; a point maps onto it over the surface's width.</summary>
    public class TimeSpanAxis : FrameworkElement, IAxis
    {
        public static readonly DependencyProperty VisibleRangeProperty =
            DependencyProperty.Register(nameof(VisibleRange), typeof(IRange), typeof(TimeSpanAxis), new PropertyMetadata(null));

        public string Id { get; set; }
        public AutoRange AutoRange { get; set; }
        public AxisAlignment AxisAlignment { get; set; } = AxisAlignment.Bottom;
        public string AxisTitle { get; set; }
        public IRange VisibleRange { get => (IRange)GetValue(VisibleRangeProperty); set => SetValue(VisibleRangeProperty, value); }
        public bool AutoTicks { get; set; } = true;
        public bool IsPrimaryAxis { get; set; } = true;
        public IComparable MajorDelta { get; set; }
        public IComparable MinorDelta { get; set; }
        public int MaxAutoTicks { get; set; } = 10;
        public int MinorsPerMajor { get; set; } = 5;
        public string TextFormatting { get; set; }
        public FrameworkElement ParentSurface { get; set; }

        public AxisInfo HitTest(Point point)
        {
            var range = VisibleRange as TimeSpanRange ?? new TimeSpanRange(TimeSpan.Zero, TimeSpan.Zero);
            double width = ParentSurface?.ActualWidth ?? 0;
            double fraction = width > 0 ? point.X / width : 0;
            return new AxisInfo { DataValue = range.Min + TimeSpan.FromTicks((long)((range.Max - range.Min).Ticks * fraction)) };
        }
    }

    /// <summary>A surface's Y axes, found by id.</summary>
    public class AxisCollection : System.Collections.ObjectModel.ObservableCollection<IAxis>
    {
        public IAxis GetAxisById(string id)
        {
            foreach (var axis in this)
            {
                if (axis.Id == id)
                {
                    return axis;
                }
            }
            return null;
        }
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        Color Stroke { get; set; }
        IDataSeries DataSeries { get; set; }
        IAxis YAxis { get; }
        string XAxisId { get; set; }
        string YAxisId { get; set; }
    }

    /// <summary>A line through a data series, on the Y axis of its id on the surface it was added to; it draws nothing.</summary>
    public class FastLineRenderableSeries : FrameworkElement, IRenderableSeries
    {
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register(nameof(Stroke), typeof(Color), typeof(FastLineRenderableSeries), new PropertyMetadata(Colors.Black));

        public static readonly DependencyProperty SelectedPointMarkerProperty =
            DependencyProperty.Register(nameof(SelectedPointMarker), typeof(object), typeof(FastLineRenderableSeries), new PropertyMetadata(null));

        public Color Stroke { get => (Color)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
        public object SelectedPointMarker { get => GetValue(SelectedPointMarkerProperty); set => SetValue(SelectedPointMarkerProperty, value); }
        public double StrokeThickness { get; set; } = 1;
        public IDataSeries DataSeries { get; set; }
        public string XAxisId { get; set; }
        public string YAxisId { get; set; }
        public SciChartSurface ParentSurface { get; set; }
        public IAxis YAxis => ParentSurface?.YAxes.GetAxisById(YAxisId);
    }
}

namespace SciChart.Charting.Visuals.PointMarkers
{
    public class EllipsePointMarker
    {
        public Color Fill { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}

namespace SciChart.Core.Extensions
{
    public static class ComparableExtensions
    {
        public static double ToDouble(this IComparable value) =>
            value is TimeSpan t ? t.Ticks : value is DateTime d ? d.Ticks : Convert.ToDouble(value, CultureInfo.InvariantCulture);
    }

    public static class EnumerableExtensions
    {
        public static void ForEachDo<T>(this System.Collections.Generic.IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        public static void RemoveWhere<T>(this System.Collections.Generic.IList<T> items, Predicate<T> match)
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (match(items[i]))
                {
                    items.RemoveAt(i);
                }
            }
        }
    }
}

namespace SciChart.Data.Model
{
    /// <summary>The visible range of an axis.</summary>
    public interface IRange
    {
        IComparable Min { get; }
        IComparable Max { get; }
        void SetMinMax(double min, double max);
        DoubleRange AsDoubleRange();
    }

    public class DoubleRange : IRange
    {
        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }
        public double Max { get; set; }
        IComparable IRange.Min => Min;
        IComparable IRange.Max => Max;

        public void SetMinMax(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public DoubleRange AsDoubleRange() => new DoubleRange(Min, Max);
    }

    /// <summary>Reads a range written "min, max".</summary>
    public class DoubleRangeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var parts = ((string)value).Split(',');
            return new DoubleRange(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
        }
    }

    /// <summary>A time range; two ranges with the same ends are equal.</summary>
    public class TimeSpanRange : IEquatable<TimeSpanRange>, IRange
    {
        IComparable IRange.Min => Min;
        IComparable IRange.Max => Max;
        public void SetMinMax(double min, double max)
        {
            Min = TimeSpan.FromTicks((long)min);
            Max = TimeSpan.FromTicks((long)max);
        }
        public DoubleRange AsDoubleRange() => new DoubleRange(Min.Ticks, Max.Ticks);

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
