/*
 * Hosts a SciChart surface for one strip chart. Dropped PID items become line series, each with
 * its own Y axis or all sharing one Y axis, and a vertical cursor line follows the acquisition
 * controller's cursor position. A dropped PID goes through CreateSeries, which fetches its values
 * from the view model and builds the data series, colour binding, axis and layout; AddSeries then
 * registers the result with the view model and the chart surface. Routed command handlers take the
 * target view from the command parameter and act on that view's chart and view model. The mouse
 * moves the cursor on a press and, through a polling timer, for as long as the button is held,
 * while controller property changes move it from outside; a flag keeps the view's own cursor
 * request from redrawing the line a second time. Arrow and page keys zoom and pan through the
 * controller and repeat while held, and SetStripChartLayout applies every axis layout (range,
 * ticks, decimals).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DataAcquisition.Interfaces;
using DataAcquisition.Models;
using DataLogging.Common.Models;
using NorveLor.Preferences.Interfaces;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Pids;
using Ixravo.PowerCal.ViewModels.StripChart;
using Ixravo.UI.Utils.DragDrop;
using PowerCal.UI.Controls.Helpers;
using PowerCalViewModels.Helpers;
using Serilog;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using SciChart.Core.Extensions;
using UnitConversion.Unit;
using PowerCal.UI.Controls.Interfaces;

namespace PowerCal.UI.Controls.StripChart
{
    /// <summary>
    /// Interaction logic for StripChartView.xaml
    /// </summary>
    public partial class StripChartView : UserControl, INotifyPropertyChanged, IPowerCalDropRegion, IStripChartPaneObject, IDisposable
    {
        /// <summary>
        /// Tick interval of the mouse polling timer that tracks the cursor while the left button is
        /// held, about 66 ticks per second.
        /// </summary>
        private readonly TimeSpan CursorScrollTimerInterval = TimeSpan.FromMilliseconds(15);
        /// <summary>
        /// True only while UpdateCursorPosition is inside RequestDaqCursorChange. If the controller
        /// raises CursorPosition synchronously during that call, UpdateChartCursor returns early
        /// instead of replacing the line that was just drawn.
        /// </summary>
        private bool _adjustingCursorPosition;
        /// <summary>
        /// Fractions of the window used as left and right padding when the cursor nears an edge;
        /// they are passed to AdjustDaqWindowIfNeeded in ScrollChartIfNeeded.
        /// </summary>
        private const double CursorScrollLeftPaddingRatio = 0.01;
        private const double CursorScrollRightPaddingRatio = 0.01;
        private const long CursorScrollTimerIntervalInMs = 15;

        /// <summary>
        /// Step used by the Left and Right arrow keys; holding Shift swaps it for the 10-second
        /// page step used by PageUp and PageDown.
        /// </summary>
        private readonly TimeSpan _panTimeSpan = TimeSpan.FromMilliseconds(500);
        private readonly TimeSpan _pageTimeSpan = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Wait between repeated actions while a zoom or pan key stays pressed, see
        /// RepeatWhileKeyIsDown.
        /// </summary>
        private readonly TimeSpan _keyRepeatDelay = TimeSpan.FromMilliseconds(200);
        private readonly IPreferencesCharting _preferencesCharting;

        /// <summary>
        /// Zoom fraction passed to ZoomIn and ZoomOut for each step; holding Shift uses the 0.3
        /// quick value instead.
        /// </summary>
        private const double _zoomNormalPercentage = 0.1;
        private const double _zoomQuickPercentage = 0.3;

        /// <summary>
        /// The cursor modifier taken from the chart's modifier group; its VerticalLines[0] is the
        /// one cursor line that UpdateChartCursor replaces.
        /// </summary>
        private readonly VerticalSliceModifier VerticalSliceModifier;
        /// <summary>
        /// Runs only from a left mouse press until the button is released, so the cursor keeps
        /// following the mouse outside the chart area.
        /// </summary>
        private readonly DispatcherTimer MousePollingTimer;
        private readonly PidDropHelper DropHelper;

        /// <summary>
        /// Grandparent view model that owns the shared X axis range, zoom reset and DAQ window. It
        /// is set only through the DataContext setter below and is null if any link in that chain
        /// is null.
        /// </summary>
        private StripChartMasterViewModel MasterVM;
        private bool _disposed = false;

        /// <summary>
        /// Hides the inherited DataContext to expose the typed view model. The getter returns null
        /// when the base context is of another type. Only assignments through this property refresh
        /// MasterVM.
        /// </summary>
        public new StripChartViewModel DataContext
        {
            get
            {
                return base.DataContext as StripChartViewModel;
            }
            set
            {
                base.DataContext = (object)value;
                MasterVM = value?.ParentViewModel?.ParentViewModel;
            }
        }

        /// <summary>
        /// Provides the strip chart series layout.
        /// </summary>
        public StripChartObjectLayout Layout => DataContext.Layout;

        /// <summary>
        /// Current layout of the shared Y axis in single-axis mode; DefaultSingleYAxisLayout holds
        /// the layout that ResetScale returns to and that IsAnyScaleParametersChanged compares
        /// against.
        /// </summary>
        public StripChartLayout SingleYAxisLayout
        {
            get; set;
        }

        public StripChartLayout DefaultSingleYAxisLayout
        {
            get; set;
        }

        /// <summary>
        /// False when there is no active buffer. Bindings learn of changes only through the
        /// PropertyChanged raised on mouse move.
        /// </summary>
        public bool IsStreaming => DataContext.DaqController.ActiveBuffer?.DaqObservable.IsDataStreamingActive ?? false;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Read through the data context chain on every access, so it reflects the master's current
        /// visible X range.
        /// </summary>
        private TimeSpanRange SharedXAxisRange => DataContext.ParentViewModel.ParentViewModel.XAxisVisibleRange;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Order matters here. DataContext is set first so that MasterVM is known and the view
        /// model can marshal updates to this dispatcher. InitializeComponent must run before the
        /// modifier lookup and NewCursorInstance, which read ChartSurface.XAxis and YAxes[0].
        /// </summary>
        public StripChartView(StripChartViewModel dataContext, IPreferencesCharting preferencesCharting)
        {
            DataContext = dataContext;
            DataContext.UpdateDispatcher = this.Dispatcher;

            InitializeComponent();

            _preferencesCharting = preferencesCharting;
            // Every preference change reaches the handler, which acts only on a Units change.
            _preferencesCharting.PropertyChanged += PreferencesUnits_PropertyChanged;


            DropHelper = new(this) { AllowedEffects = DragDropEffects.Copy };

            //Initialize the cursor
            VerticalSliceModifier =
                (VerticalSliceModifier)((
                                            (ModifierGroup)ChartSurface.ChartModifier).ChildModifiers.First(x => x is VerticalSliceModifier));
            // Adds the single cursor line at time zero; the First call above throws if the
            // modifier group has no VerticalSliceModifier.
            VerticalSliceModifier.VerticalLines.Add(NewCursorInstance(TimeSpan.Zero));

            MousePollingTimer = new DispatcherTimer()
            {
                Interval = CursorScrollTimerInterval
            };

            SingleYAxisLayout = new();
            DefaultSingleYAxisLayout = new();

            // Matched by the unsubscription in Dispose.
            DataContext.DaqController.PropertyChanged += DaqController_PropertyChanged;
        }

        /// <summary>
        /// Rebuilds all series so that their values are fetched again in the newly chosen
        /// measurement system.
        /// </summary>
        private async void PreferencesUnits_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IPreferencesUnits.Units))
            {
                await RedrawSeries(_preferencesCharting.Units);
            }
        }

        private void SciChartSurface_PreviewLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The cursor cannot be placed with the mouse during playback.
            if (DataContext.IsPlaying)
            {
                return;
            }

            //Set the cursor position
            var mousePoint = Mouse.GetPosition(ChartSurface.XAxis as System.Windows.UIElement);
            // The position is taken relative to the X axis element so that HitTest in
            // UpdateCursorPosition can map it to a time.
            UpdateCursorPosition(mousePoint);

            //Polling handles mouse outside the chart area.
            MousePollingTimer.Tick += MousePollingTimer_Tick;
            MousePollingTimer.Start();
        }

        private void SciChartSurface_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Resets zoom on the master view model, which holds the shared X range for all charts.
            MasterVM.ResetZoom();
        }

        private void DaqController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(DataContext.DaqController.CursorPosition):
                    // Invoke is synchronous, and Render priority lets the cursor redraw ahead of
                    // lower-priority dispatcher work.
                    this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                    {
                        UpdateChartCursor(DataContext.DaqController.CursorPosition);
                    }));
                    break;
            }
        }

        /// <summary>
        /// These command handlers take the view from e.Parameter rather than using this. CanExecute
        /// stays at its default false when the parameter is not a StripChartView.
        /// </summary>
        private void DeleteSeries_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var sendingView = e.Parameter as StripChartView;
            if (sendingView is not null)
            {
                e.CanExecute = sendingView.DataContext.SelectedSeries.Any();
            }
        }

        private void DeleteSeries_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var sendingView = (e.Parameter as StripChartView);
            if (sendingView is not null)
            {
                // Only the series returned by SelectedPidSeries is removed.
                RemoveSeries(sendingView, sendingView.DataContext.SelectedPidSeries);
            }
        }

        private void DeleteAllSeries_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var parameter = e.Parameter as StripChartView;
            if (parameter is not null)
            {
                e.CanExecute = parameter.DataContext.PowerCalSeries.Count > 0;
            }
        }

        private void DeleteAllSeries_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var parameter = e.Parameter as StripChartView;
            if (parameter is not null)
            {
                // ToList takes a snapshot because RemoveSeries removes entries from PowerCalSeries
                // during the loop.
                foreach (var series in parameter.DataContext.PowerCalSeries.ToList())
                {
                    RemoveSeries(parameter, series);
                }
            }
        }

        private void DeleteAllSeriesButThis_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var parameter = e.Parameter as StripChartView;
            // Enabled only when a series is selected and at least one other series exists to
            // remove.
            if (parameter is not null && (parameter.DataContext.SelectedPidSeries is not null) && parameter.DataContext.PowerCalSeries.Count > 1)
            {
                e.CanExecute = true;
            }
        }

        private void DeleteAllSeriesButThis_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var parameter = e.Parameter as StripChartView;
            if (parameter is not null)
            {
                // Removes every series whose PID is not selected; if several PIDs are selected,
                // all of them are kept.
                var toRemove = parameter.DataContext.PowerCalSeries.Where(s => { return !s.Pid.IsSelected; });
                foreach (var series in toRemove.ToList())
                {
                    RemoveSeries(parameter, series);
                }
            }
        }

        private void SetSingleYAxis_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var parameter = e.Parameter as StripChartView;
            if (parameter is not null)
            {
                e.CanExecute = parameter.DataContext.IsSingleYAxisModeEnabled == false &&
                               parameter.DataContext.PowerCalSeries.Count > 0;
            }
        }

        private void SetSingleYAxis_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var parameter = e.Parameter as StripChartView;
            if (parameter is not null)
            {
                // Replaces all per-series axes with the shared axis and re-points every renderable
                // series to it before any layout is applied.
                parameter.ChartSurface.YAxes.Clear();
                parameter.ChartSurface.YAxes.Add(parameter.DataContext.SingleYAxis);
                foreach (var renderSeries in parameter.ChartSurface.RenderableSeries)
                {
                    renderSeries.YAxisId = parameter.DataContext.SingleYAxis.Id;
                }
                parameter.ChartSurface.InvalidateElement();
                parameter.ChartSurface.InvalidateMeasure();
                parameter.ChartSurface.InvalidateVisual();
                // ZoomExtents fits the shared axis to all data first, so the captured min and max
                // become the new default single-axis layout.
                parameter.ChartSurface.ZoomExtents();
                SingleYAxisLayout.YAxisMaxValue =
                    parameter.DataContext.SingleYAxis.VisibleRange.Max.ToDouble();
                SingleYAxisLayout.YAxisMinValue =
                    parameter.DataContext.SingleYAxis.VisibleRange.Min.ToDouble();
                SingleYAxisLayout.YAxisMajorTicks = parameter.DataContext.SingleYAxis.MaxAutoTicks;
                SingleYAxisLayout.YAxisMinorTicks = parameter.DataContext.SingleYAxis.MinorsPerMajor;
                SingleYAxisLayout.NumDecimals =
                    StripChartHelpers.CalculateUserFriendlyNumberOfDecimals(
                        SingleYAxisLayout.YAxisMaxValue,
                        SingleYAxisLayout.YAxisMinValue,
                        SingleYAxisLayout.YAxisMajorTicks,
                        _preferencesCharting.MaxStripChartAxisDecimals);

                // Both properties now reference the same object. SetStripChartMinMax later assigns
                // a new object to SingleYAxisLayout, so the default stays as captured here.
                DefaultSingleYAxisLayout = SingleYAxisLayout;
                SetStripChartLayout(parameter.DataContext.SingleYAxis, SingleYAxisLayout);
                parameter.DataContext.IsSingleYAxisModeEnabled = true;
            }
        }

        private void SetMultipleAxes_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var parameter = e.Parameter as StripChartView;
            if (parameter is not null)
            {
                e.CanExecute = parameter.DataContext.IsSingleYAxisModeEnabled;
            }
        }

        private void SetMultipleAxes_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var parameter = e.Parameter as StripChartView;
            if (parameter is null)
                return;

            // Clears the flag, then gives back each series its own axis, but only for series
            // currently on the chart. The refresh calls below act on this view's surface.
            parameter.DataContext.IsSingleYAxisModeEnabled = false;
            parameter.ChartSurface.YAxes.Clear();
            foreach (var series in parameter.DataContext.PowerCalSeries)
            {
                if (parameter.ChartSurface.RenderableSeries.Contains(series.SciChartSeries))
                {
                    var renderAxis = series.SciChartAxis;
                    parameter.ChartSurface.YAxes.Add(renderAxis);
                    series.SciChartSeries.YAxisId = renderAxis.Id;
                }
            }
            this.ChartSurface.InvalidateElement();
            this.ChartSurface.InvalidateMeasure();
            this.ChartSurface.InvalidateVisual();
            ChartSurface.ZoomExtents();
        }

        private void SetStripChartMinMax_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Null-safe chain: CanExecute is false when the parameter is not a view or nothing is
            // selected.
            var parameter = (e.Parameter as StripChartView)?.DataContext;
            var selectedSeries = parameter?.SelectedPidSeries;
            e.CanExecute = selectedSeries is not null;
        }

        private void SetStripChartMinMax_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var parameter = e.Parameter as StripChartView;
            SetStripChartMinMax(parameter.DataContext);
        }

        private void ResetScale_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var parameter = e.Parameter as StripChartView;
            var context = parameter?.DataContext;
            if (context is null)
            {
                return;
            }

            // Reset is offered only when the selected series' axis differs from its default
            // layout.
            e.CanExecute = IsAnyScaleParametersChanged(context);
        }

        private void ResetScale_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var parameter = e.Parameter as StripChartView;
            if (parameter is null)
            {
                return;
            }

            ResetScale(parameter);
        }

        /// <summary>
        /// The axis removed is the one whose Id matches the series' YAxisId. In single-axis mode
        /// that is the shared axis, so it is removed with any series and added back below once no
        /// axes remain.
        /// </summary>
        private static void RemoveSeries(StripChartView view, PowerCalSeries powerCalSeriesToRemove)
        {
            view.ChartSurface.YAxes.RemoveWhere(y => y.Id.Equals(powerCalSeriesToRemove.SciChartSeries.YAxisId));
            view.ChartSurface.RenderableSeries.Remove(powerCalSeriesToRemove.SciChartSeries);
            // Detached so that later layout changes of the removed series no longer touch this
            // chart's axes.
            powerCalSeriesToRemove.PropertyChanged -= view.PowerCalSeries_PropertyChanged;
            view.DataContext.Remove(powerCalSeriesToRemove);

            // Keeps at least one Y axis on the chart, because NewCursorInstance and CreateSeries
            // read YAxes[0].
            if (view.DataContext.IsSingleYAxisModeEnabled && view.ChartSurface.YAxes.Count == 0)
            {
                view.ChartSurface.YAxes.Add(view.DataContext.SingleYAxis);
            }
            else if (view.ChartSurface.YAxes.Count == 0)
            {
                InsertDefaultYAxis(view);
            }
        }

        /// <summary>
        /// Placeholder axis with a fixed 0 to 100 range. CreateSeries recognises it by its title,
        /// compared case-insensitively, and swaps it for the first real series' axis.
        /// </summary>
        private static void InsertDefaultYAxis(StripChartView view)
        {
            NumericAxis axis = new();
            axis.AxisTitle = "Measurement";
            axis.AutoRange = AutoRange.Never;
            axis.AxisAlignment = AxisAlignment.Right;
            axis.VisibleRange = new DoubleRange(0, 100);
            view.ChartSurface.YAxes.Add(axis);
        }

        //Part of the IPowerCalDropRegion interface
        public bool AcceptsItem(object pItem)
        {
            // Accepts a PID item only when the chart's data slot is vacant or already holds that
            // PID; any other object is refused.
            if (pItem is IBasePidItemViewModel)
            {
                var pidvm = pItem as IBasePidItemViewModel;
                var data = DataContext.Data;
                if (data.Vacant)
                {
                    return true;
                }
                else if (data.Pids.Contains(pidvm.Pid))
                {
                    return true;
                }
            }
            return false;
        }

        //Part of the IPowerCalDropRegion interface
        public async Task<FrameworkElement> AddItem(object pItem)
        {
            // pItem must be a sequence, or the cast throws. Items are handled in order, and each
            // PID that is actually added raises the count. Once the count reaches
            // MaxNumberPidsPerStripChart, one message is shown and the remaining items are
            // skipped.
            foreach (var item in (IEnumerable<object>)pItem)
            {
                if (item is IBasePidItemViewModel)
                {
                    var pidvm = (IBasePidItemViewModel)item;
                    int maxSeries = DataContext.MaxNumberPidsPerStripChart;
                    if (DataContext.PowerCalSeries.Count < maxSeries)
                    {
                        // Falls back to metric when no charting preferences are available.
                        var displayAsUnit = (MeasurementSystem?)_preferencesCharting?.Units ?? MeasurementSystem.Metric;
                        await AddPid(pidvm, displayAsUnit);
                    }
                    else
                    {
                        MessageBox.Show("The maximum number of " + maxSeries  + " PIDs per chart has been reached."
                            , "Adding PIDs", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                    }
                }
                else if (item is PowerCalSeries)
                {
                    var series = item as PowerCalSeries;
                    AddSeries(series);
                }
            }
            // Always returns null; the chart itself is updated in place.
            return null;
        }

        /// <summary>
        /// Registers the series with the view model only when no series has the same PID,
        /// requesting the data slot first if it is vacant. The renderable series is still added to
        /// the chart if it is missing, even when the view model already held the series.
        /// </summary>
        private void AddSeries(PowerCalSeries series)
        {
            bool pidSeriesExists = DataContext.PowerCalSeries.Any(s =>
            {
                return s.Pid.Pid == series.Pid.Pid;
            });

            if (pidSeriesExists == false)
            {
                if ((DataContext.Data.Vacant) && (DataContext.TryRequestData(series.Pid.Pid) == false))
                {
                    return;
                }

                DataContext.AddPidSeries(series);
            }

            if (ChartSurface.RenderableSeries.Contains(series.SciChartSeries) == false)
            {
                ChartSurface.RenderableSeries.Add(series.SciChartSeries);
                // Refits the axes to include the newly added data.
                ChartSurface.ZoomExtents();
            }
        }

        /// <summary>
        /// Skips items with no PID or with a PID already charted; CreateSeries returns null when
        /// data cannot be requested.
        /// </summary>
        private async Task AddPid(IBasePidItemViewModel pidvm, MeasurementSystem displayAsUnit)
        {
            if ((pidvm?.Pid) is not null)
            {
                bool pidExists = DataContext.PowerCalSeries.Any(s => s.Pid.Pid == pidvm.Pid);

                if (pidExists == false)
                {
                    var series = await CreateSeries(pidvm, displayAsUnit);
                    if (series is not null)
                    {
                        AddSeries(series);
                    }
                }
            }
        }

        private async Task RedrawSeries(MeasurementSystem displayAsUnit)
        {
            // Works on a snapshot. Each series is removed and then recreated from its PID one at a
            // time, and no custom layout is passed, so every rebuilt series gets a freshly
            // computed layout.
            var seriesToRedraw = DataContext.PowerCalSeries.ToArray();
            foreach (var series in seriesToRedraw)
            {
                RemoveSeries(this, series);
                await AddPid(series.Pid, displayAsUnit);
            }
        }

        /// <summary>
        /// Returns null when the data slot is vacant and the request is refused. Otherwise it
        /// fetches values from the master's start boundary time of day, builds the data series,
        /// axis, line series and layout, and places the axis on the chart. The caller adds the line
        /// series through AddSeries.
        /// </summary>
        public async Task<PowerCalSeries> CreateSeries(IBasePidItemViewModel pidvm, MeasurementSystem displayAsUnit, StripChartLayout customStripChartLayout = null)
        {
            if (!DataContext.Data.Vacant || DataContext.TryRequestData(pidvm.Pid))
            {
                var dataSeries = new XyDataSeries<TimeSpan, double>
                {
                    SeriesName = pidvm.Name
                };

                var pidValues = await DataContext.GetSeriesData(
                                    pidvm.Pid,
                                    MasterVM.DaqController.StartBoundary.TimeOfDay,
                                    displayAsUnit
                                );

                foreach (var item in pidValues)
                {
                    // Every point starts with metadata marking it as not selected.
                    dataSeries.Append(item.Key, item.Value, new SelectedPointMetadata() { IsSelected = false });
                }

                double samplePeriod = 0;

                if (pidValues.Count >= 2)
                {
                    // Average spacing between samples in milliseconds; for example, 11 points from
                    // 0 to 1000 ms give 1000 / 10 = 100 ms. With fewer than two points it stays 0.
                    samplePeriod = (pidValues.Keys.Last().TotalMilliseconds - pidValues.Keys.First().TotalMilliseconds) / (pidValues.Count - 1);
                }

                if (pidvm.PidColor?.Color == Colors.Transparent)
                {
                    // A transparent colour is replaced with one generated from the PID name.
                    pidvm.PidColor = new PidColorViewModel(ColorGenerator.Generate(pidvm.Name), pidvm.Name);
                }

                //fastLineSeries bindings
                var PidColorBinding = new Binding("Color")
                {
                    Source = pidvm.PidColor,
                    Mode = BindingMode.TwoWay
                };

                // The one two-way binding to the PID colour drives the axis tick brush, the line
                // stroke and the selected point marker, so recolouring the PID updates all three.
                var PidSciChartBrush = new SolidColorBrush(pidvm.PidColor.Color);
                BindingOperations.SetBinding(PidSciChartBrush, SolidColorBrush.ColorProperty, PidColorBinding);

                //Add y-axis
                var axis = new NumericAxis()
                {
                    Id = pidvm.Name.Replace(" ", "").Replace("/", "") + pidvm.Pid.GetHashCode().ToString() + "Axis",
                    AxisTitle = null,
                    TickTextBrush = PidSciChartBrush,
                    AxisAlignment = AxisAlignment.Right,
                    VisibleRange = new DoubleRange(dataSeries.YMax.ToDouble(), dataSeries.YMin.ToDouble())
                };

                // The first series replaces the placeholder axis at index 0. In single-axis mode
                // the shared axis is put back instead of adding the new one.
                if ((ChartSurface.YAxes[0].AxisTitle?.ToLower().Equals(("measurement")) ?? false))
                {
                    ChartSurface.YAxes[0] = axis;
                }
                else if (DataContext.IsSingleYAxisModeEnabled)
                {
                    ChartSurface.YAxes.Clear();
                    ChartSurface.YAxes.Add(DataContext.SingleYAxis);
                }
                else
                {
                    int rightYAxesCount = ChartSurface.YAxes.Where(y => y.AxisAlignment == AxisAlignment.Right)
                        .Count();
                    int leftYAxesCount = ChartSurface.YAxes.Where(y => y.AxisAlignment == AxisAlignment.Left)
                        .Count();
                    // Puts the new axis on the side with fewer axes, right on a tie; with two
                    // right and one left axis it goes left.
                    axis.AxisAlignment = rightYAxesCount <= leftYAxesCount ? AxisAlignment.Right : AxisAlignment.Left;
                    ChartSurface.YAxes.Add(axis);
                }

                //build series property bindings here
                var series = new FastLineRenderableSeries()
                {
                    XAxisId = "TimeAxis",
                    YAxisId = DataContext.IsSingleYAxisModeEnabled ? DataContext.SingleYAxis.Id : axis.Id,
                    Stroke = pidvm.PidColor.Color,
                    StrokeThickness = 2,
                    DataSeries = dataSeries,
                    SelectedPointMarker = new EllipsePointMarker
                    {
                        Fill = pidvm.PidColor.Color,
                        Width = 5.5,
                        Height = 5.5
                    },
                };
                // Overrides the fixed stroke set above so that it follows later colour changes.
                series.SetBinding(FastLineRenderableSeries.StrokeProperty, PidColorBinding);
                series.SetBinding(FastLineRenderableSeries.SelectedPointMarkerProperty, PidColorBinding);

                // With no data points the computed layout defaults to a range of 0 to 10.
                var yMax = dataSeries.Count > 0 ? dataSeries.YMax.ToDouble() : 10;
                var yMin = dataSeries.Count > 0 ? dataSeries.YMin.ToDouble() : 0;

                var stripChartLayout = new StripChartLayout()
                {
                    YAxisMinValue = yMin,
                    YAxisMaxValue = yMax,
                    YAxisMajorTicks = axis.MaxAutoTicks,
                    YAxisMinorTicks = axis.MinorsPerMajor,
                    NumDecimals =
                        StripChartHelpers.CalculateUserFriendlyNumberOfDecimals(
                            yMax, yMin, axis.MaxAutoTicks,
                            this._preferencesCharting.MaxStripChartAxisDecimals)
                };

                // customStripChartLayout may be null. PowerCalSeries receives both the custom and
                // the computed layout, and the layout applied is whatever it exposes as
                // StripChartLayout.
                var powerCalSeries = new PowerCalSeries(series, pidvm, samplePeriod, dataSeries, axis, customStripChartLayout, stripChartLayout);
                // Lets later layout changes on the series reach its axis; the handler is detached
                // in RemoveSeries and Dispose.
                powerCalSeries.PropertyChanged += PowerCalSeries_PropertyChanged;
                SetStripChartLayout(axis, powerCalSeries.StripChartLayout);

                return powerCalSeries;
            }

            return null;
        }

        private void PowerCalSeries_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var series = sender as PowerCalSeries;

            if (series == null)
            {
                return;
            }

            // Only a StripChartLayout change is acted on; all other property changes are ignored.
            if (e.PropertyName == nameof(PowerCalSeries.StripChartLayout))
            {
                SetStripChartLayout(series.SciChartAxis, series.StripChartLayout);
            }
        }

        private void MousePollingTimer_Tick(object sender, EventArgs e)
        {
            //If the mouse button was lifted while outside of the
            //chart area, stop the polling and call the mouse
            //up event handler directly.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // Button still held: keep moving the cursor, even when the mouse is outside the
                // chart area.
                System.Windows.Point mousePoint = Mouse.GetPosition(ChartSurface.XAxis as System.Windows.UIElement);
                UpdateCursorPosition(mousePoint);
            }
            else
            {
                if (Mouse.Captured is SciChartSurface)
                {
                    // Releases capture only when a SciChartSurface holds it.
                    Mouse.Capture(null);
                }

                MousePollingTimer.Stop();
                MousePollingTimer.Tick -= MousePollingTimer_Tick;
            }
        }

        private void UpdateCursorPosition(System.Windows.Point cursorPoint)
        {
            long boundaryOffset = 100;
            long boundaryStart = boundaryOffset;
            // Clamps the cursor to 100 ticks (10 µs) inside each end of the entire bounds. For
            // example, a hit test at -5 ms becomes 100 ticks.
            long boundaryEnd = MasterVM.DaqController.EntireBounds.Ticks - boundaryOffset;

            // The X axis must be a time axis, because the hit test value is cast to TimeSpan.
            var x1 = (TimeSpan)ChartSurface.XAxis.HitTest(cursorPoint).DataValue;
            // Bound cursor at start and end if it moves out of range.
            if (x1.Ticks < boundaryStart)
            {
                x1 = new TimeSpan(boundaryStart);
            }
            else if (x1.Ticks > boundaryEnd)
            {
                x1 = new TimeSpan(boundaryEnd);
            }

            // The window scrolls first, then the line is drawn locally, and only then is the
            // controller told, with the echo flag set.
            ScrollChartIfNeeded(x1);
            UpdateChartCursor(x1);

            _adjustingCursorPosition = true;
            try
            {
                DataContext.DaqController.RequestDaqCursorChange(x1);
            }
            finally
            {
                _adjustingCursorPosition = false;
            }

        }

        private void ScrollChartIfNeeded(TimeSpan newDaqCursorTime)
        {
            // Passes the current shared visible width as minimumWindowSpan together with the 1%
            // padding ratios.
            MasterVM.AdjustDaqWindowIfNeeded(
                leftPadRatio: CursorScrollLeftPaddingRatio,
                rightPadRatio: CursorScrollRightPaddingRatio,
                minimumWindowSpan: SharedXAxisRange.Max - SharedXAxisRange.Min,
                cursor: newDaqCursorTime);
        }

        public void UpdateChartCursor(TimeSpan cursorPosition)
        {
            if (_adjustingCursorPosition)
            {
                return;
            }

            // The line is replaced rather than moved, and only when its position actually changes.
            var currentCursorPosition = (TimeSpan)VerticalSliceModifier.VerticalLines[0].X1;
            if (currentCursorPosition != cursorPosition)
            {
                VerticalSliceModifier.VerticalLines[0] = NewCursorInstance(cursorPosition);
            }
        }
        public void SetStripChartLayout(IAxis numericAxis, StripChartLayout stripChartLayout)
        {
            // Turns off auto ticks, applies the range, tick counts and deltas, sets the decimals,
            // and finally makes this axis the only primary axis.
            numericAxis.AutoTicks = false;
            numericAxis.VisibleRange.SetMinMax(stripChartLayout.YAxisMinValue, stripChartLayout.YAxisMaxValue);
            numericAxis.MinorsPerMajor = stripChartLayout.YAxisMinorTicks;
            numericAxis.MaxAutoTicks = stripChartLayout.YAxisMajorTicks;
            var interval = StripChartHelpers.CalculateYAxisInterval(stripChartLayout.YAxisMaxValue, stripChartLayout.YAxisMinValue,
                stripChartLayout.YAxisMajorTicks);
            numericAxis.MajorDelta = interval;
            // Minor delta divides the major interval; for example, an interval of 20 with 4 minor
            // ticks gives 5.
            numericAxis.MinorDelta = interval / stripChartLayout.YAxisMinorTicks;

            // Formats decimal zero with "F" using the layout's decimal count, so the result is a
            // format string such as "0.00" for 2 decimals or "0" for 0 decimals.
            numericAxis.TextFormatting =
                string.Format(
                new NumberFormatInfo { NumberDecimalDigits = stripChartLayout.NumDecimals },
                    "{0:F}",
                    new decimal());
            // Clears every primary flag so that only the axis passed in ends up primary.
            ChartSurface.YAxes.ForEachDo(x =>
            {
                if (x.IsPrimaryAxis)
                {
                    x.IsPrimaryAxis = false;
                }
            });
            numericAxis.IsPrimaryAxis = true;
        }

        private void SetStripChartMinMax(StripChartViewModel seriesDataContext)
        {
            // Opens a modal dialog prefilled from the selected series' axis. Decimals come from
            // the series layout, or are computed when it has none, or come from SingleYAxisLayout
            // in single-axis mode.
            var series = seriesDataContext?.SelectedPidSeries;
            if (series != null)
            {
                var renderSeries = series.SciChartSeries;
                var yAxis = renderSeries.YAxis;
                var visibleRange = yAxis.VisibleRange.AsDoubleRange();
                var selectedSeriesDataContext = new StripChartMinMaxViewModel(_preferencesCharting)
                {
                    StripChartMinVal = visibleRange.Min,
                    StripChartMaxVal = visibleRange.Max,
                    StripChartMajorTicks = yAxis.MaxAutoTicks,
                    StripChartMinorTicks = yAxis.MinorsPerMajor,
                    Name = yAxis.AxisTitle,
                    NumDecimals = series.StripChartLayout?.NumDecimals ?? StripChartHelpers.CalculateUserFriendlyNumberOfDecimals(visibleRange.Min, visibleRange.Max, yAxis.MaxAutoTicks, _preferencesCharting.MaxStripChartAxisDecimals)
                };

                if (seriesDataContext.IsSingleYAxisModeEnabled)
                {
                    selectedSeriesDataContext.NumDecimals = SingleYAxisLayout.NumDecimals;
                }

                var setDataWindow = new SetStripChartMinMax(Application.Current.MainWindow,
                    selectedSeriesDataContext);
                var result = setDataWindow.ShowDialog();
                if (result == true)
                {
                    var newStripChartLayout = new StripChartLayout
                    {
                        YAxisMajorTicks = selectedSeriesDataContext.StripChartMajorTicks,
                        YAxisMinorTicks = selectedSeriesDataContext.StripChartMinorTicks,
                        YAxisMaxValue = selectedSeriesDataContext.StripChartMaxVal,
                        YAxisMinValue = selectedSeriesDataContext.StripChartMinVal,
                        NumDecimals = selectedSeriesDataContext.NumDecimals
                    };

                    // In single-axis mode the layout is applied directly and stored as
                    // SingleYAxisLayout, leaving the default untouched. Otherwise it is handed to
                    // the series, and it reaches the axis through PowerCalSeries_PropertyChanged
                    // when the series raises its StripChartLayout change.
                    if (seriesDataContext.IsSingleYAxisModeEnabled)
                    {
                        SetStripChartLayout(yAxis, newStripChartLayout);
                        SingleYAxisLayout = newStripChartLayout;
                        return;
                    }
                    series.SetStripChartLayout(newStripChartLayout);
                }
            }
        }

        public void ResetScale(StripChartView view)
        {
            var viewModel = view.DataContext;
            if (viewModel is null)
            {
                return;
            }
            var pidSeries = viewModel.SelectedPidSeries;
            if (pidSeries is null)
            {
                return;
            }
            // The selected series' axis is first set to its data extents, then the default layout
            // is applied on top.
            pidSeries.SciChartSeries.YAxis.VisibleRange = new DoubleRange(pidSeries.SciChartSeries.DataSeries.YMax.ToDouble(), pidSeries.SciChartSeries.DataSeries.YMin.ToDouble());

            if (view.DataContext.IsSingleYAxisModeEnabled)
            {
                SetStripChartLayout(viewModel.SingleYAxis, DefaultSingleYAxisLayout);
                SingleYAxisLayout = DefaultSingleYAxisLayout;
            }
            else
            {
                pidSeries.SetStripChartLayout(pidSeries.DefaultStripChartLayout);
            }
        }

        /// <summary>
        /// Restores single-axis mode from a saved layout. The steps are the same as
        /// SetSingleYAxis_Executed, but the given layout is used and DefaultSingleYAxisLayout is
        /// not changed.
        /// </summary>
        public void DeserializeSingleYAxisFromLayout(StripChartView sendingView,
            StripChartLayout layout)
        {
            sendingView.ChartSurface.YAxes.Clear();
            sendingView.ChartSurface.YAxes.Add(sendingView.DataContext.SingleYAxis);
            foreach (var renderSeries in sendingView.ChartSurface.RenderableSeries)
            {
                renderSeries.YAxisId = sendingView.DataContext.SingleYAxis.Id;
            }
            sendingView.ChartSurface.InvalidateElement();
            sendingView.ChartSurface.InvalidateMeasure();
            sendingView.ChartSurface.InvalidateVisual();
            sendingView.ChartSurface.ZoomExtents();

            SetStripChartLayout(sendingView.DataContext.SingleYAxis, layout);
            SingleYAxisLayout = layout;
            sendingView.DataContext.IsSingleYAxisModeEnabled = true;
        }

        private bool IsAnyScaleParametersChanged(StripChartViewModel seriesDataContext)
        {
            var series = seriesDataContext.SelectedPidSeries;
            if (series is null)
            {
                return false;
            }

            var renderSeries = series?.SciChartSeries;
            if (renderSeries is null)
            {
                return false;
            }

            bool isMaxScaleValueChanged;
            bool isMinScaleValueChanged;
            bool isMajorTicksChanged;
            bool isMinorTicksChanged;
            bool isNumDecimalsChanged;

            // In single-axis mode the shared axis is compared with DefaultSingleYAxisLayout, and
            // the current decimals are taken from SingleYAxisLayout.
            if (seriesDataContext.IsSingleYAxisModeEnabled)
            {
                isMaxScaleValueChanged =
                    !seriesDataContext.SingleYAxis.VisibleRange.Max.Equals(DefaultSingleYAxisLayout.YAxisMaxValue);
                isMinScaleValueChanged =
                    !seriesDataContext.SingleYAxis.VisibleRange.Min.Equals(DefaultSingleYAxisLayout.YAxisMinValue);
                isMajorTicksChanged =
                    !seriesDataContext.SingleYAxis.MaxAutoTicks.Equals(DefaultSingleYAxisLayout.YAxisMajorTicks);
                isMinorTicksChanged =
                    !seriesDataContext.SingleYAxis.MinorsPerMajor.Equals(DefaultSingleYAxisLayout.YAxisMinorTicks);
                isNumDecimalsChanged =
                    !SingleYAxisLayout.NumDecimals.Equals(DefaultSingleYAxisLayout.NumDecimals);
            }
            else
            {
                // For a per-series axis, the range is compared with the series' data extents,
                // while tick counts and decimals are compared with DefaultStripChartLayout.
                var seriesLayout = series.DefaultStripChartLayout;
                isMaxScaleValueChanged =
                    !renderSeries.DataSeries.YMax.Equals(renderSeries.YAxis.VisibleRange.Max);
                isMinScaleValueChanged =
                    !renderSeries.DataSeries.YMin.Equals(renderSeries.YAxis.VisibleRange.Min);
                isMajorTicksChanged =
                    !renderSeries.YAxis.MaxAutoTicks.Equals(seriesLayout.YAxisMajorTicks);
                isMinorTicksChanged =
                    !renderSeries.YAxis.MinorsPerMajor.Equals(seriesLayout.YAxisMinorTicks);
                int defaultNumDecimals = seriesLayout.NumDecimals;
                int numDecimals = series.StripChartLayout.NumDecimals;
                isNumDecimalsChanged = !numDecimals.Equals(defaultNumDecimals);
            }

            bool isAnyScaleParametersChanged = isNumDecimalsChanged
                                               || isMajorTicksChanged
                                               || isMinorTicksChanged
                                               || isMaxScaleValueChanged
                                               || isMinScaleValueChanged;

            return isAnyScaleParametersChanged;
        }

        #region Positioning

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Detaches from every series and from the controller, then disposes the view model. Once
        /// _disposed is set, later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    foreach (var series in DataContext.PowerCalSeries)
                    {
                        series.PropertyChanged -= PowerCalSeries_PropertyChanged;
                    }

                    DataContext.DaqController.PropertyChanged -= DaqController_PropertyChanged;
                    DataContext?.Dispose();
                }
            }

            _disposed = true;
        }

        private VerticalLineAnnotation NewCursorInstance(TimeSpan cursorPosition)
        {
            // Uses absolute coordinates on the current X axis and the first Y axis. It is not
            // editable, so the line moves only through code.
            var line = new VerticalLineAnnotation() { Name = "VerticalLineAnnotation" };

            line.Stroke = new SolidColorBrush(Colors.LightSeaGreen);
            line.StrokeThickness = 0.5;
            line.CoordinateMode = AnnotationCoordinateMode.Absolute;
            line.X1 = cursorPosition;
            line.IsEditable = false;
            line.XAxisId = ChartSurface.XAxis.Id;
            line.YAxisId = ChartSurface.YAxes[0].Id;
            return line;
        }

        public IAxis GetAxis(string id)
        {
            return ChartSurface.YAxes.GetAxisById(id);
        }

        #endregion

        #region User Input

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // IsRendering stays true while series are rebuilt and their layouts are reapplied.
            DataContext.IsRendering = true;

            // Snapshot, because the loop removes and adds entries in PowerCalSeries.
            var result = DataContext.PowerCalSeries.ToList();
            var enumerator = result.GetEnumerator();
            while (enumerator.MoveNext())
            {

                var pidSeries = enumerator.Current;
                if (pidSeries.SciChartSeries is not null)
                {
                    continue;
                }

                var displayAsUnit = (MeasurementSystem?)_preferencesCharting?.Units ?? MeasurementSystem.Metric;

                // Series without a renderable part are recreated with their stored layout passed
                // as the custom layout. The old entry is always removed, and it is replaced only
                // when creation succeeds.
                var powerCalSeries = await CreateSeries(pidSeries.Pid, displayAsUnit, pidSeries.StripChartLayout);
                DataContext.Remove(pidSeries);
                if (powerCalSeries is not null)
                {
                    DataContext.AddPidSeries(powerCalSeries);
                    AddSeries(powerCalSeries);
                    pidSeries = null;
                }
            }

            // Reapplies every layout after all axes exist on the chart.
            foreach (var pidSeries in DataContext.PowerCalSeries)
            {
                SetStripChartLayout(pidSeries.SciChartAxis, pidSeries.StripChartLayout);
            }

            DataContext.IsRendering = false;
        }

        private void UserControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Gives bindings a chance to refresh the streaming state, which is not otherwise
            // notified.
            OnPropertyChanged(nameof(IsStreaming));
        }

        private async void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Every key is marked handled, including keys with no case below. Nothing happens
            // while data is streaming.
            e.Handled = true;

            if (DataContext.DaqController.ActiveBuffer?.DaqObservable.IsDataStreamingActive ?? false)
            {
                return;
            }

            var zoomPercentage = _zoomNormalPercentage;
            var panTimeSpan = _panTimeSpan;
            // Only Shift on its own selects the 0.3 zoom step and the 10-second pan step.
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                zoomPercentage = _zoomQuickPercentage;
                panTimeSpan = _pageTimeSpan;
            }

            switch (e.Key)
            {
                // Up zooms out and Down zooms in.
                case Key.Up:
                    await RepeatWhileKeyIsDown(e,
                        () => { DataContext.DaqController.ZoomOut(zoomPercentage); });
                    break;

                case Key.Down:
                    await RepeatWhileKeyIsDown(e,
                        () => { DataContext.DaqController.ZoomIn(zoomPercentage); });
                    break;

                case Key.Left:
                    await RepeatWhileKeyIsDown(e,
                        () =>
                        {
                            DataContext.DaqController.PanLeft(panTimeSpan,
                                _preferencesCharting.IsCursorCenteredWhenPanningWithKeyboard);
                        });
                    break;

                case Key.Right:
                    await RepeatWhileKeyIsDown(e,
                        () =>
                        {
                            DataContext.DaqController.PanRight(panTimeSpan,
                                _preferencesCharting.IsCursorCenteredWhenPanningWithKeyboard);
                        });
                    break;

                case Key.PageUp:
                    await RepeatWhileKeyIsDown(e,
                        () =>
                        {
                            DataContext.DaqController.PanLeft(_pageTimeSpan,
                                _preferencesCharting.IsCursorCenteredWhenPanningWithKeyboard);
                        });
                    break;

                case Key.PageDown:
                    await RepeatWhileKeyIsDown(e,
                        () =>
                        {
                            DataContext.DaqController.PanRight(_pageTimeSpan,
                                _preferencesCharting.IsCursorCenteredWhenPanningWithKeyboard);
                        });
                    break;

                case Key.Home:
                    // Home and End pan by the extreme time spans to reach the start or end. They
                    // run once, without repeating and without cursor centering.
                    DataContext.DaqController.PanLeft(TimeSpan.MinValue, false);
                    break;

                case Key.End:
                    DataContext.DaqController.PanRight(TimeSpan.MaxValue, false);
                    break;
            }
        }

        private async Task RepeatWhileKeyIsDown(KeyEventArgs e, Action repeat)
        {
            // Auto-repeated KeyDown events are ignored; the first press drives the repetition
            // itself.
            if (e.IsRepeat)
            {
                return;
            }

            // The action runs, then waits 200 ms and runs again while the key stays down. A key
            // held for 700 ms runs it at 0, 200, 400 and 600 ms, four times in all. Awaiting the
            // delay lets the UI keep processing input.
            do
            {
                repeat();
                await Task.Delay(_keyRepeatDelay);
            }
            while (Keyboard.IsKeyDown(e.Key));
        }

        #endregion

    }
}
