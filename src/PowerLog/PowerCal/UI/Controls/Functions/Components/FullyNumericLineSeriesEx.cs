/*
 * Draws a calibration function on an Infragistics chart as straight segments between consecutive
 * points, with an optional marker element per point built from MarkerTemplate. Viewport, window,
 * items source and data context changes call RenderSeries, which clears the root canvas and
 * rebuilds the lines and markers. Point coordinates come from a FunctionTuneItemViewModelEx. X
 * values come from its values column, and Y values come from its keys column or its DummyColumn.
 * Either the tuned value or, for a reference line, the fixed value is read from each cell.
 * GetRange reports axis extents from the same view model's columns, and Item lets hit testing
 * return the DataPoint behind a marker.
 */
using Calibrations.Interfaces;
using Infragistics.Controls.Charts;
using Ixravo.PowerCal.ViewModels.Functions;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.Utils.Interfaces;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PowerCal.UI.Controls.Functions.Components
{
    internal class FullyNumericLineSeriesEx : Series
    {
        #region Fields

        /// <summary>
        /// These strings are matched in PropertyUpdatedOverride and equal the names passed to
        /// Register for XAxisProperty and YAxisProperty.
        /// </summary>
        public const string XAxisPropertyName = "XAxis";
        public const string YAxisPropertyName = "YAxis";

        /// <summary>
        /// The template is loaded once per point in RenderSeriesOverride, and when it is null no
        /// markers are drawn.
        /// </summary>
        public static readonly DependencyProperty MarkerTemplateProperty =
           DependencyProperty.Register("MarkerTemplate", typeof(DataTemplate), typeof(FullyNumericLineSeriesEx),
               new PropertyMetadata(default(DataTemplate)));

        public static readonly DependencyProperty XAxisProperty =
            DependencyProperty.Register("XAxis", typeof(NumericXAxis), typeof(FullyNumericLineSeriesEx),
                new PropertyMetadata(default(NumericXAxis)));

        public static readonly DependencyProperty YAxisProperty =
            DependencyProperty.Register("YAxis", typeof(NumericYAxis), typeof(FullyNumericLineSeriesEx),
                new PropertyMetadata(default(NumericYAxis)));

        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(FullyNumericLineSeriesEx),
                new PropertyMetadata(default(Brush)));

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness", typeof(double), typeof(FullyNumericLineSeriesEx),
                new PropertyMetadata(default(double)));

        /// <summary>
        /// When true, the series plots each cell's FixedValue instead of TuneValue and draws
        /// nothing if the view model has no FixedCalItem.
        /// </summary>
        public static readonly DependencyProperty IsReferenceLineProperty =
            DependencyProperty.Register("IsReferenceLine", typeof(bool), typeof(FullyNumericLineSeriesEx),
                new PropertyMetadata(false));
        #endregion

        #region Constructor

        public FullyNumericLineSeriesEx()
        {
            // Lets a default style keyed on this type apply instead of the base series style.
            this.DefaultStyleKey = typeof(FullyNumericLineSeriesEx);
        }
        #endregion

        #region Properties

        public DataTemplate MarkerTemplate
        {
            get => (DataTemplate)this.GetValue(MarkerTemplateProperty);
            set => this.SetValue(MarkerTemplateProperty, value);
        }

        public NumericXAxis XAxis
        {
            get { return (NumericXAxis)this.GetValue(XAxisProperty); }
            set { this.SetValue(XAxisProperty, value); }
        }

        public NumericYAxis YAxis
        {
            get { return (NumericYAxis)this.GetValue(YAxisProperty); }
            set { this.SetValue(YAxisProperty, value); }
        }

        public Brush Stroke
        {
            get { return (Brush)this.GetValue(StrokeProperty); }
            set { this.SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)this.GetValue(StrokeThicknessProperty); }
            set { this.SetValue(StrokeThicknessProperty, value); }
        }

        public bool IsReferenceLine
        {
            get { return (bool)this.GetValue(IsReferenceLineProperty); }
            set { this.SetValue(IsReferenceLineProperty, value); }
        }

        /// <summary>
        /// Reported as true whatever MarkerTemplate holds, and markers are still skipped at render
        /// time when the template is null.
        /// </summary>
        public override bool HasMarkers => true;

        #endregion

        #region Method
        /// <summary>
        /// Gets the actual template for the marker
        /// </summary>
        /// <returns>Returns marker template</returns>
        public override DataTemplate GetActualMarkerTemplate()
        {
            return this.MarkerTemplate;
        }

        protected override void ViewportRectChangedOverride(Rect oldViewportRect, Rect newViewportRect)
        {
            base.ViewportRectChangedOverride(oldViewportRect, newViewportRect);
            // Scaled pixel positions depend on the viewport, so every segment and marker is
            // rebuilt, without animation.
            this.RenderSeries(false);
        }

        protected override void WindowRectChangedOverride(Rect oldWindowRect, Rect newWindowRect)
        {
            base.WindowRectChangedOverride(oldWindowRect, newWindowRect);
            // A change of the visible window changes every scaled position, so the series is
            // redrawn.
            this.RenderSeries(false);
        }

        protected override void PropertyUpdatedOverride(object sender, string propertyName, object oldValue, object newValue)
        {
            base.PropertyUpdatedOverride(sender, propertyName, oldValue, newValue);

            switch (propertyName)
            {
                // A new source or context means different points, so the canvas is rebuilt.
                case "ItemsSource":
                case "DataContext":
                    this.RenderSeries(false);
                    break;

                case XAxisPropertyName:
                    // Registration is moved from the old axis to the new one, so the series is
                    // tied only to the axis currently assigned.
                    if (oldValue != null)
                    {
                        ((Axis)oldValue).DeregisterSeries(this);
                    }

                    if (newValue != null)
                    {
                        ((Axis)newValue).RegisterSeries(this);
                    }

                    // The series re-renders itself when UpdateRange returns false or when the axis
                    // was removed. A null XAxis turns the left side into !true, which is false, so
                    // in that case only the removal test decides.
                    if (!(this.XAxis?.UpdateRange() ?? true) || (newValue == null && oldValue != null))
                    {
                        this.RenderSeries(false);
                    }
                    break;

                case YAxisPropertyName:
                    if (oldValue != null)
                    {
                        ((Axis)oldValue).DeregisterSeries(this);
                    }

                    if (newValue != null)
                    {
                        ((Axis)newValue).RegisterSeries(this);
                    }

                    // Same handling as the X axis, applied to YAxis.
                    if (!(this.YAxis?.UpdateRange() ?? true) || (newValue == null && oldValue != null))
                    {
                        this.RenderSeries(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// Extents come from the view model bound as ItemsSource. A column of doubles gives its
        /// minimum and maximum, e.g. values 2.5, 4 and 7 give a range of 2.5 to 7. Any other source
        /// falls back to the base range.
        /// </summary>
        protected override AxisRange GetRange(Axis axis)
        {
            var lVm = this.ItemsSource as FunctionTuneItemViewModelEx;

            if (lVm != null)
            {
                // Any axis that is not XAxis takes the second branch.
                if (axis == this.XAxis)
                {
                    if (lVm.TunableCalItem.ValueColumn is IColumn<double> lColumn)
                    {
                        return new AxisRange(lColumn.Values.Min(v => v.Value), lColumn.Values.Max(v => v.Value));
                    }

                    // A column that is not IColumn<double> yields a range from 0 to its count,
                    // e.g. 5 entries give 0 to 5.
                    return new AxisRange(0, lVm.TunableCalItem.ValueColumn.Count);
                }
                else
                {
                    if (lVm.TunableCalItem.KeyColumn is IColumn<double> lColumn)
                    {
                        return new AxisRange(lColumn.Values.Min(v => v.Value), lColumn.Values.Max(v => v.Value));
                    }

                    return new AxisRange(0, lVm.TunableCalItem.ValueColumn.Count);
                }
            }

            return base.GetRange(axis);
        }

        protected override void RenderSeriesOverride(bool animate)
        {
            base.RenderSeriesOverride(animate);

            // Drawing needs a laid-out viewport, a canvas, both axes and data. When any is
            // missing, the canvas children are left as they are.
            if (this.Viewport.IsEmpty || this.RootCanvas == null || this.XAxis == null || this.YAxis == null || this.ItemsSource == null)
            {
                return;
            }

            var lVm = this.DataContext as FunctionTuneItemViewModelEx;
            // Returning here, before the canvas is cleared, leaves any earlier content of a
            // reference line in place.
            if (this.IsReferenceLine && lVm.FixedCalItem == null)
            {
                return;
            }

            // One selector reads both the X and Y cells, taking FixedValue for the reference line
            // and TuneValue otherwise, then casts the result to double.
            var lGetXValue = this.IsReferenceLine ? (Func<ICellValueViewModel, double>)(vv => (double)vv.FixedValue.Value) : (vv => (double)vv.TuneValue.Value);
            // X cells come from the ValuesColumnIndex column of each FunctionValues row. Y cells
            // come from KeysColumnIndex unless a DummyColumn supplies them.
            var lXItems = lVm.FunctionValues.AsEnumerable().Select(v => v.Field<ICellValueViewModel>(lVm.ValuesColumnIndex)).ToList();
            var lYItems = lVm.DummyColumn == null ? lVm.FunctionValues.AsEnumerable().Select(v => v.Field<ICellValueViewModel>(lVm.KeysColumnIndex)).ToList() : lVm.DummyColumn.ToList();
            // With DummyColumn Y values, a collapsed Y range whose minimum equals its maximum is
            // widened one unit beyond the lowest and highest tuned values, e.g. values 3 to 8 give
            // 2 to 9.
            if (lVm.DummyColumn != null && Equals(this.YAxis.MinimumValue, this.YAxis.MaximumValue))
            {
                this.YAxis.MinimumValue = (double)lYItems.Min(n => (object)n.TuneValue.Value) - 1;
                this.YAxis.MaximumValue = (double)lYItems.Max(n => (object)n.TuneValue.Value) + 1;
            }

            // Each render starts from an empty canvas, discarding the previous lines and markers.
            this.RootCanvas.Children.Clear();

            // The loop draws Count - 1 segments joining consecutive points, e.g. a Count of 4
            // joins points 0-1, 1-2 and 2-3.
            for (var i = 0; i < lVm.TunableCalItem.Count - 1; ++i)
            {
                var lPoint1 = new Point(lGetXValue(lXItems[i]), lGetXValue(lYItems[i]));
                var lPoint2 = new Point(lGetXValue(lXItems[i + 1]), lGetXValue(lYItems[i + 1]));

                // Each axis's ScaleValue converts the data values into canvas pixel positions.
                lPoint1 = new Point(this.XAxis.ScaleValue(lPoint1.X), this.YAxis.ScaleValue(lPoint1.Y));
                lPoint2 = new Point(this.XAxis.ScaleValue(lPoint2.X), this.YAxis.ScaleValue(lPoint2.Y));

                // A segment with any infinite or NaN end is dropped, so one bad point removes both
                // segments touching it while the rest of the curve stays.
                if (!double.IsInfinity(lPoint1.X) && !double.IsInfinity(lPoint1.Y) && !double.IsInfinity(lPoint2.X) && !double.IsInfinity(lPoint2.Y) &&
                    !double.IsNaN(lPoint1.X) && !double.IsNaN(lPoint1.Y) && !double.IsNaN(lPoint2.X) && !double.IsNaN(lPoint2.Y))
                {
                    this.RootCanvas.Children.Add(new Line { X1 = lPoint1.X, Y1 = lPoint1.Y, X2 = lPoint2.X, Y2 = lPoint2.Y, Stroke = this.Stroke, StrokeThickness = this.StrokeThickness });
                }
            }

            var lMarkerTemplate = this.MarkerTemplate;
            if (lMarkerTemplate != null)
            {
                // Creates one marker per point. Each marker's DataContext is a DataPoint holding
                // the cell view models and the reference flag, not pixel positions.
                for (var i = 0; i < lVm.TunableCalItem.Count; i++)
                {
                    var lFrameworkElement = lMarkerTemplate.LoadContent() as FrameworkElement;
                    lFrameworkElement.DataContext = new DataPoint(lXItems[i], lYItems[i], this.IsReferenceLine);
                    this.RootCanvas.Children.Add(lFrameworkElement);
                }
            }
        }

        protected override object Item(object sender, Point point)
        {
            // Markers built by RenderSeriesOverride carry a DataPoint, so a hit on one returns
            // that point, and any other hit defers to the base lookup.
            if (sender is FrameworkElement lFrameworkElement && lFrameworkElement.DataContext is DataPoint)
            {
                return lFrameworkElement.DataContext;
            }

            return base.Item(sender, point);
        }
        #endregion
    }
}
