/*
 * Holds the companion state for a function graph. It derives axis ranges and display formats from
 * the bound FunctionTuneItemViewModelEx, tracks the mouse cursor, the nearest data point and the
 * drag text, and reports whether the function can be drawn. FunctionVm is a dependency property,
 * and its change callback moves the PropertyChanged and TuneValueChanged subscriptions from the
 * old view model to the new one. Tune value changes and FixedCalItem changes call
 * RedrawSeriesInvoker, which the host assigns so the graph can redraw its series.
 */
using PowerCal.UI.Controls.Functions.Components;
using Calibrations.CalibrationItems;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.Functions;
using System;
using System.ComponentModel;
using System.Windows;

namespace PowerCal.UI.Controls.Functions.ViewModels
{
    public class FunctionGraphCompanionViewModel : DependencyObject, INotifyPropertyChanged
    {
        private Point _MouseCursor;
        private DataPoint _NearestCursor;
        private string _DragText = null;
        private Action _RedrawSeriesInvoker = () => { };

        #region Visual Properties
        /// <summary>
        /// When the key column spans a single value, the axis is widened by one
        /// MajorAdjustIncrement on each side so it has a nonzero width. For example, all keys at 5
        /// with an increment of 1 give an axis from 4 to 6.
        /// </summary>
        public double KeyAxisMin
        {
            get
            {
                if (FunctionVm != null)
                {
                    if (FunctionVm.KeyColumnMin == FunctionVm.KeyColumnMax)
                        return FunctionVm.KeyColumnMin - FunctionVm.TunableCalItem.KeyColumn.MajorAdjustIncrement;
                    else return FunctionVm.KeyColumnMin;
                }
                // This line is reached only when FunctionVm is null, because both branches above
                // return, so it always yields NaN.
                return FunctionVm?.KeyColumnMin ?? double.NaN;
            }
        }
        public double KeyAxisMax
        {
            get
            {
                if (FunctionVm != null)
                {
                    if (FunctionVm.KeyColumnMin == FunctionVm.KeyColumnMax)
                        return FunctionVm.KeyColumnMax + FunctionVm.TunableCalItem.KeyColumn.MajorAdjustIncrement;
                }
                // This line is reached either when FunctionVm is null, giving NaN, or when the
                // range is not degenerate, giving the plain maximum.
                return FunctionVm?.KeyColumnMax ?? double.NaN;
            }
        }
        /// <summary>
        /// The value axis follows the same widening rule as the key axis, but uses the value
        /// column's MajorAdjustIncrement.
        /// </summary>
        public double ValueAxisMin
        {
            get
            {
                if (FunctionVm != null)
                {
                    if (FunctionVm.ValueColumnMin == FunctionVm.ValueColumnMax)
                        return FunctionVm.ValueColumnMin - FunctionVm.TunableCalItem.ValueColumn.MajorAdjustIncrement;
                    else
                        return FunctionVm.ValueColumnMin;
                }
                return FunctionVm?.ValueColumnMin ?? double.NaN;
            }
        }
        public double ValueAxisMax
        {
            get
            {
                if (FunctionVm != null)
                {
                    if (FunctionVm.ValueColumnMin == FunctionVm.ValueColumnMax)
                        return FunctionVm.ValueColumnMax + FunctionVm.TunableCalItem.ValueColumn.MajorAdjustIncrement;
                }
                return FunctionVm?.ValueColumnMax ?? double.NaN;
            }
        }
        /// <summary>
        /// A function can be graphed only when the relevant calibration item's value column holds
        /// doubles: the tunable item in Tune mode, and the fixed item in any other mode. When
        /// forDisplayMode is given, it overrides the view model's current mode.
        /// </summary>
        public static bool CanBeGraphed(FunctionTuneItemViewModelEx vm, CalibrationDisplayMode? forDisplayMode = null)
        {
            if ((forDisplayMode ?? vm.CurrentDisplayMode) == CalibrationDisplayMode.Tune)
            {
                if (vm.TunableCalItem.ValueColumn is Column<double>)
                    return true;
            }
            else
            {
                if (vm.FixedCalItem.ValueColumn is Column<double>)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Builds a composite format such as "{0:F2}" from the column's DisplayFormat; with no view
        /// model or column, the result is "{0:}".
        /// </summary>
        public string KeyDisplayFormat { get => "{0:" + FunctionVm?.TunableCalItem?.KeyColumn?.DisplayFormat + "}"; }
        public string ValueDisplayFormat { get => "{0:" + FunctionVm?.TunableCalItem?.ValueColumn?.DisplayFormat + "}"; }
        public Point MouseCursor
        {
            get => _MouseCursor;
            set
            {
                _MouseCursor = value;
                NotifyPropertyChanged(nameof(MouseCursor));
                NotifyPropertyChanged(nameof(MouseFollow));
            }
        }
        /// <summary>
        /// Returns the cursor position shifted 40 right and 18 down. This property has no setter,
        /// so MouseCursor's setter raises its change notification.
        /// </summary>
        public Point MouseFollow
        {
            get => new Point(MouseCursor.X + 40, MouseCursor.Y + 18);
        }
        public DataPoint NearestCursor
        {
            get => _NearestCursor;
            set
            {
                _NearestCursor = value;
                NotifyPropertyChanged(nameof(NearestCursor));
            }
        }
        public FunctionTuneItemViewModelEx FunctionVm
        {
            get => (FunctionTuneItemViewModelEx)GetValue(FunctionVmProperty);
            set => SetValue(FunctionVmProperty, value);
        }
        public static readonly DependencyProperty FunctionVmProperty =
            DependencyProperty.Register(nameof(FunctionVm), typeof(FunctionTuneItemViewModelEx), typeof(FunctionGraphCompanionViewModel), new PropertyMetadata(null, FunctionVmChanged));
        private static void FunctionVmChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FunctionGraphCompanionViewModel vm)
            {
                // Remove old event listeners
                if (e.OldValue is FunctionTuneItemViewModelEx fx)
                {
                    fx.PropertyChanged -= vm.FunctionVm_PropertyChanged;
                    fx.TuneValueChanged -= vm.FunctionVm_TuneValueChanged;
                }
                // Add new event listeners
                if (e.NewValue is FunctionTuneItemViewModelEx fn)
                {
                    fn.PropertyChanged += vm.FunctionVm_PropertyChanged;
                    fn.TuneValueChanged += vm.FunctionVm_TuneValueChanged;
                    // A null property name signals that all properties changed, so the axis
                    // limits, formats and CanDraw are read again. This is raised only when the new
                    // value is a view model; clearing FunctionVm raises nothing.
                    vm.NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// The setter replaces null with a no-op, so callers can invoke this action without a null
        /// check.
        /// </summary>
        public Action RedrawSeriesInvoker
        {
            get => _RedrawSeriesInvoker;
            set => _RedrawSeriesInvoker = value ?? (() => { });
        }
        private void FunctionVm_TuneValueChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(nameof(CanDraw));
            RedrawSeriesInvoker();
        }
        private void FunctionVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A display mode change can switch CanBeGraphed between the tunable and the fixed
            // value column, so CanDraw is evaluated again.
            if (e.PropertyName == nameof(FunctionTuneItemViewModelEx.CurrentDisplayMode))
            {
                NotifyPropertyChanged(nameof(CanDraw));
            }
            if (e.PropertyName == nameof(FunctionTuneItemViewModelEx.FixedCalItem))
            {
                NotifyPropertyChanged(nameof(CanDrawFixed));
                RedrawSeriesInvoker();
            }
        }
        public string DragText
        {
            get => _DragText;
            set
            {
                _DragText = value;
                NotifyPropertyChanged(nameof(DragText));
            }
        }
        /// <summary>
        /// CanDraw follows the current display mode, while CanDrawFixed always checks the fixed
        /// calibration item.
        /// </summary>
        public bool CanDraw { get => FunctionVm != null && CanBeGraphed(FunctionVm, FunctionVm.CurrentDisplayMode); }
        public bool CanDrawFixed { get => FunctionVm != null && CanBeGraphed(FunctionVm, CalibrationDisplayMode.Fixed); }
        #endregion

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string prop = null)
        {
            PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(prop));
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Checks only the keys of x: it returns false at the first NaN or infinite key, and true
        /// otherwise, including for an empty column.
        /// </summary>
        private static bool IsAFunction(Column<double> x, Column<double> y)
        {
            foreach (var key in x.Values)
            {
                if (double.IsNaN(key.Value)) return false;
                if (double.IsInfinity(key.Value)) return false;
            }
            return true;
        }
        #endregion
    }
}
