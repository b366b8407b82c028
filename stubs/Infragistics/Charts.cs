// Stand-in for Infragistics' XamDataChart (InfragisticsWPF DataChart), which no registry here serves: a plain chart whose
// series draw themselves on their own canvas, with numeric axes that map data values onto the chart's size and take
// their range from the series registered on them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.Controls.Charts")]

namespace Infragistics.Controls.Charts
{
    public enum InteractionState
    {
        None
    }

    public class AxisRange
    {
        public AxisRange(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public double Minimum { get; }

        public double Maximum { get; }
    }

    public class DataChartMouseButtonEventArgs : EventArgs
    {
        private readonly MouseButtonEventArgs mouseArgs;

        public DataChartMouseButtonEventArgs(object chart, object item, MouseButtonEventArgs mouseArgs)
        {
            Chart = chart;
            Item = item;
            this.mouseArgs = mouseArgs;
        }

        public object Chart { get; }

        public object Item { get; }

        public Point GetPosition(IInputElement relativeTo)
        {
            return mouseArgs.GetPosition(relativeTo);
        }
    }

    /// <summary>
    /// The series one over the other, filling the chart.
    /// </summary>
    public class XamDataChart : Grid
    {
        private Rect windowRect = new Rect(0, 0, 1, 1);

        public XamDataChart()
        {
            Axes.CollectionChanged += (s, e) =>
            {
                foreach (Axis axis in e.NewItems ?? new Axis[0])
                {
                    axis.Chart = this;
                }
            };
            Series.CollectionChanged += (s, e) =>
            {
                Children.Clear();
                foreach (var series in Series)
                {
                    Children.Add(series);
                }
            };
            MouseLeftButtonDown += XamDataChart_MouseLeftButtonDown;
        }

        public event EventHandler<DataChartMouseButtonEventArgs> SeriesMouseLeftButtonDown;

        public ObservableCollection<Axis> Axes { get; } = new ObservableCollection<Axis>();

        public ObservableCollection<Series> Series { get; } = new ObservableCollection<Series>();

        public InteractionState DefaultInteraction { get; set; }

        public bool HorizontalZoomable { get; set; }

        public bool VerticalZoomable { get; set; }

        /// <summary>
        /// The part of the chart in view, each side from 0 to 1.
        /// </summary>
        public Rect WindowRect
        {
            get { return windowRect; }
            set
            {
                var old = windowRect;
                windowRect = value;
                foreach (var series in Series)
                {
                    series.OnWindowRectChanged(old, value);
                }
            }
        }

        private void XamDataChart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var series = Series.FirstOrDefault(s => s.IsAncestorOf(e.OriginalSource as DependencyObject));
            if (series != null)
            {
                SeriesMouseLeftButtonDown?.Invoke(this, new DataChartMouseButtonEventArgs(this, series.ItemAt(e.OriginalSource, e.GetPosition(series)), e));
            }
        }
    }

    public abstract class Axis : Control
    {
        private readonly List<Series> series = new List<Series>();

        internal XamDataChart Chart { get; set; }

        protected IEnumerable<Series> RegisteredSeries => series;

        public void RegisterSeries(Series registered)
        {
            if (!series.Contains(registered))
            {
                series.Add(registered);
            }
        }

        public void DeregisterSeries(Series registered)
        {
            series.Remove(registered);
        }

        /// <summary>
        /// The chart coordinate of a data value.
        /// </summary>
        public abstract double ScaleValue(double unscaledValue);
    }

    public abstract class NumericAxisBase : Axis
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(object), typeof(NumericAxisBase), new PropertyMetadata(null));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(object), typeof(NumericAxisBase), new PropertyMetadata(null));

        public static readonly DependencyProperty MinorIntervalProperty =
            DependencyProperty.Register("MinorInterval", typeof(double), typeof(NumericAxisBase), new PropertyMetadata(double.NaN));

        private double actualMinimum;
        private double actualMaximum = 1;

        public double MinimumValue { get; set; } = double.NaN;

        public double MaximumValue { get; set; } = double.NaN;

        public Brush MinorStroke { get; set; }

        public Brush TickStroke { get; set; }

        public double TickLength { get; set; }

        public void ResetCachedEnhancedInterval()
        {
        }

        /// <summary>
        /// Takes the range from MinimumValue and MaximumValue, or else from the registered series; true when it changed.
        /// </summary>
        public bool UpdateRange(bool immediate = false)
        {
            var ranges = RegisteredSeries.Select(s => s.GetRange(this)).Where(r => r != null).ToList();
            double minimum = !double.IsNaN(MinimumValue) ? MinimumValue : ranges.Count > 0 ? ranges.Min(r => r.Minimum) : 0;
            double maximum = !double.IsNaN(MaximumValue) ? MaximumValue : ranges.Count > 0 ? ranges.Max(r => r.Maximum) : 1;
            bool changed = minimum != actualMinimum || maximum != actualMaximum;
            actualMinimum = minimum;
            actualMaximum = maximum;
            if (changed)
            {
                foreach (var series in RegisteredSeries)
                {
                    series.RenderSeries(false);
                }
            }
            return changed;
        }

        protected abstract bool IsVertical { get; }

        public override double ScaleValue(double unscaledValue)
        {
            double fraction = (unscaledValue - actualMinimum) / (actualMaximum - actualMinimum);
            return IsVertical ? (1 - fraction) * (Chart?.ActualHeight ?? 0) : fraction * (Chart?.ActualWidth ?? 0);
        }

        public double UnscaleValue(double scaledValue)
        {
            double size = IsVertical ? Chart?.ActualHeight ?? 0 : Chart?.ActualWidth ?? 0;
            double fraction = IsVertical ? 1 - scaledValue / size : scaledValue / size;
            return actualMinimum + fraction * (actualMaximum - actualMinimum);
        }
    }

    public abstract class StraightNumericAxisBase : NumericAxisBase
    {
    }

    public class NumericXAxis : StraightNumericAxisBase
    {
        protected override bool IsVertical => false;
    }

    public class NumericYAxis : StraightNumericAxisBase
    {
        protected override bool IsVertical => true;
    }

    /// <summary>
    /// A series draws itself on its root canvas when asked to render.
    /// </summary>
    public abstract class Series : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(Series), new PropertyMetadata(null));

        protected Series()
        {
            AddVisualChild(RootCanvas);
            SizeChanged += (s, e) => ViewportRectChangedOverride(new Rect(e.PreviousSize), new Rect(e.NewSize));
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        protected Canvas RootCanvas { get; } = new Canvas();

        protected Rect Viewport => ActualWidth > 0 && ActualHeight > 0 ? new Rect(0, 0, ActualWidth, ActualHeight) : Rect.Empty;

        public virtual bool HasMarkers => false;

        public virtual DataTemplate GetActualMarkerTemplate()
        {
            return null;
        }

        public void RenderSeries(bool animate)
        {
            RenderSeriesOverride(animate);
        }

        protected virtual void RenderSeriesOverride(bool animate)
        {
        }

        protected virtual void ViewportRectChangedOverride(Rect oldViewportRect, Rect newViewportRect)
        {
        }

        protected virtual void WindowRectChangedOverride(Rect oldWindowRect, Rect newWindowRect)
        {
        }

        protected virtual void PropertyUpdatedOverride(object sender, string propertyName, object oldValue, object newValue)
        {
        }

        protected internal virtual AxisRange GetRange(Axis axis)
        {
            return null;
        }

        /// <summary>
        /// The data item under the point of an element of this series, if any.
        /// </summary>
        protected virtual object Item(object sender, Point point)
        {
            return null;
        }

        internal object ItemAt(object sender, Point point)
        {
            return Item(sender, point);
        }

        internal void OnWindowRectChanged(Rect oldWindowRect, Rect newWindowRect)
        {
            WindowRectChangedOverride(oldWindowRect, newWindowRect);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            PropertyUpdatedOverride(this, e.Property.Name, e.OldValue, e.NewValue);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            return RootCanvas;
        }
    }

    /// <summary>
    /// The major and minor tick values of an axis.
    /// </summary>
    public abstract class TickmarkValues : DependencyObject
    {
        public abstract IEnumerable<double> MajorValues();

        public abstract IEnumerable<double> MinorValues();
    }
}
