// Stand-in for SciChart's chart surface, modifiers and annotations (SciChart WPF is not served here): the elements
// the strip chart's XAML names, holding its axes, series, cursor lines and modifiers. Nothing is drawn but the
// surface's transparent area, which takes the mouse and drops as the real chart does.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Axes")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.RenderableSeries")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Annotations")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.PointMarkers")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.ChartModifiers")]

namespace SciChart.Charting.Visuals
{
    /// <summary>The chart: one X axis, the Y axes, the series drawn against them and the modifiers.</summary>
    public class SciChartSurface : Control, ISciChartSurface
    {
        private TimeSpanAxis _xAxis;
        private ChartModifierBase _chartModifier;

        public SciChartSurface()
        {
            RenderableSeries.CollectionChanged += RenderableSeries_CollectionChanged;
        }

        public TimeSpanAxis XAxis
        {
            get => _xAxis;
            set
            {
                _xAxis = value;
                if (value != null)
                {
                    value.ParentSurface = this;
                }
            }
        }

        public AxisCollection YAxes { get; } = new AxisCollection();

        public ObservableCollection<IRenderableSeries> RenderableSeries { get; } = new ObservableCollection<IRenderableSeries>();

        public ChartModifierBase ChartModifier
        {
            get => _chartModifier;
            set
            {
                _chartModifier = value;
                if (value != null)
                {
                    value.ParentSurface = this;
                }
            }
        }

        private void RenderableSeries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var series in e.NewItems ?? Array.Empty<object>())
            {
                if (series is FastLineRenderableSeries line)
                {
                    line.ParentSurface = this;
                }
            }
        }

        public void ZoomExtents()
        {
        }

        public void InvalidateElement() => InvalidateVisual();

        protected override void OnRender(DrawingContext drawingContext) =>
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));

        public IDisposable SuspendUpdates() => new UpdateToken();

        private sealed class UpdateToken : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}

namespace SciChart.Charting.ChartModifiers
{
    public abstract class ChartModifierBase : FrameworkElement
    {
        public Visuals.SciChartSurface ParentSurface { get; set; }
    }

    [ContentProperty(nameof(ChildModifiers))]
    public class ModifierGroup : ChartModifierBase
    {
        public ObservableCollection<ChartModifierBase> ChildModifiers { get; } = new ObservableCollection<ChartModifierBase>();
    }

    /// <summary>The vertical cursor lines of a chart.</summary>
    public class VerticalSliceModifier : ChartModifierBase
    {
        public ObservableCollection<VerticalLineAnnotation> VerticalLines { get; } = new ObservableCollection<VerticalLineAnnotation>();
    }

    public class RubberBandXyZoomModifier : ChartModifierBase
    {
    }
}

namespace SciChart.Charting.Visuals.Annotations
{
    public enum AnnotationCoordinateMode { Absolute, Relative, RelativeX, RelativeY }

    /// <summary>A vertical line at X1 on the axes of its ids.</summary>
    public class VerticalLineAnnotation : FrameworkElement
    {
        public AnnotationCoordinateMode CoordinateMode { get; set; }
        public bool IsEditable { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public IComparable X1 { get; set; }
        public string XAxisId { get; set; }
        public string YAxisId { get; set; }
    }
}
