/*
 * Keeps an Infragistics tile manager in step with a strip chart pane view model, showing each
 * strip chart view model as a StripChartView tile and each gauge zone view model as a GaugeZone
 * tile. The main constructor builds tiles for the items already present and then follows the view
 * model's two collection-changed events. Each tile writes its new size back into its view model's
 * Layout, and new items without a Row are put below the lowest existing tile. GetObjectData walks
 * the tiles in order to build saveable chart and gauge zone records. Close commands are passed to
 * the pane view model's remove commands, and Dispose detaches the handlers and disposes the tiles.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataAcquisition.Lorsatix.Pid;
using DataLogging.Common;
using DataLogging.Common.Interfaces;
using NorveLor.Preferences.Interfaces;
using Infragistics.Controls.Layouts;
using PowerCal.UI.Controls.Gauges;
using Ixravo.PowerCal.ViewModels.Gauges;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Pids;
using Ixravo.PowerCal.ViewModels.StripChart;
using Serilog;
using PowerCal.UI.Controls.Interfaces;
using Color = System.Windows.Media.Color;

namespace PowerCal.UI.Controls.StripChart
{
    public partial class StripChartPaneContent : UserControl, IDataLogSerializable<object>, IDisposable
    {
        /// <summary>
        /// Looks the tile manager up by its XAML name on every access, so it is null if no element
        /// of that name and type exists.
        /// </summary>
        public XamTileManager TileManager => FindName("XamTileManager") as XamTileManager;
        private readonly StripChartPaneViewModel _chartPaneViewModel;
        private readonly IPreferencesCharting _preferencesCharting;
        /// <summary>
        /// Set only by the parameterless constructor, where no pane view model is supplied; the
        /// CanExecute handlers then return early without enabling their command or marking the
        /// event handled.
        /// </summary>
        private readonly bool _isBackwardsCompatibilityModeEnabled;
        /// <summary>
        /// Makes Dispose(bool) do its work at most once.
        /// </summary>
        private bool _disposedValue;

        [Obsolete("Kept only for legacy compatibility with PowerCal to avoid a memory leak due to its strip chart architecture.")]
        public StripChartPaneContent()
        {
            InitializeComponent();
            _isBackwardsCompatibilityModeEnabled = true;
        }
        public StripChartPaneContent(StripChartPaneViewModel chartPaneViewModel, IPreferencesCharting preferencesCharting)
        {
            InitializeComponent();

            // Stays null when the parameterless constructor is used, which is why Dispose checks
            // it before unsubscribing.
            _chartPaneViewModel = chartPaneViewModel;
            // Both subscriptions are removed again in Dispose; until then the view model holds a
            // reference to this control.
            _chartPaneViewModel.StripChartViewModels_CollectionChanged += StripChartPaneViewModel_StripChartViewModels_CollectionChanged;
            _chartPaneViewModel.GaugeZoneViewModels_CollectionChanged += ChartPaneViewModel_GaugeZoneViewModels_CollectionChanged;
            _preferencesCharting = preferencesCharting;
            // Items already in the view model are turned into tiles here, because the
            // collection-changed handlers only report later changes.
            AddStripCharts(_chartPaneViewModel.StripChartViewModels);
            AddGaugeZones(_chartPaneViewModel.GaugeZoneViewModels);
        }
        private void StripChartPaneViewModel_StripChartViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only events raised by a StripChartPaneViewModel are acted on; anything else is
            // ignored.
            if (!(sender is StripChartPaneViewModel))
            {
                return;
            }
            // Old items are removed before new ones are added, so a Replace swaps the tile. A
            // Reset carries neither old nor new items, so it changes no tiles here.
            RemoveStripCharts(e.OldItems?.Cast<StripChartViewModel>());
            AddStripCharts(e.NewItems?.Cast<StripChartViewModel>());
        }

        private void ChartPaneViewModel_GaugeZoneViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!(sender is StripChartPaneViewModel))
            {
                return;
            }
            RemoveGaugeZones(e.OldItems?.Cast<GaugeZoneViewModel>());
            AddGaugeZones(e.NewItems?.Cast<GaugeZoneViewModel>());
        }

        /// <summary>
        /// A null sequence is a no-op; each view model gets one new StripChartView tile, appended
        /// to the end of the tile manager's items.
        /// </summary>
        private void AddStripCharts(IEnumerable<StripChartViewModel> stripChartViewModels)
        {
            if (stripChartViewModels == null)
            {
                return;
            }
            foreach (StripChartViewModel stripChartViewModel in stripChartViewModels)
            {
                var stripChartView = new StripChartView(stripChartViewModel, _preferencesCharting);
                stripChartView.SizeChanged += StripChartView_SizeChanged;
                // A stored Row is kept; a null Row gets the next free row. Because each view is
                // added before the next one is placed, adding two charts when rows 0 and 2 exist
                // gives them rows 3 and 4.
                stripChartViewModel.Layout.Row = stripChartViewModel.Layout.Row ?? GetNextTileManagerRow();

                // A saved size is applied only when both height and width are real numbers; NaN in
                // either leaves the tile manager to size the tile itself.
                if (!double.IsNaN(stripChartViewModel.Layout.DesiredHeight) && !double.IsNaN(stripChartViewModel.Layout.DesiredWidth))
                {
                    var tileConstraints = new TileConstraints
                    {
                        PreferredHeight = stripChartViewModel.Layout.DesiredHeight,
                        PreferredWidth = stripChartViewModel.Layout.DesiredWidth
                    };
                    XamTileManager.SetConstraints(stripChartView, tileConstraints);
                }

                TileManager.Items.Add(stripChartView);
            }
        }

        /// <summary>
        /// Stores the tile's new size in its view model's Layout, which is what AddStripCharts
        /// reads back as the preferred size when the chart is placed again.
        /// </summary>
        private void StripChartView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            StripChartViewModel StripChartViewModel = ((StripChartView)sender).DataContext;
            StripChartViewModel.Layout.DesiredHeight = e.NewSize.Height;
            StripChartViewModel.Layout.DesiredWidth = e.NewSize.Width;
        }

        /// <summary>
        /// Remove the input strip charts.
        /// </summary>
        /// <param name="stripChartViewModels">The view models of the strip charts to remove.</param>
        public void RemoveStripCharts(IEnumerable<StripChartViewModel> stripChartViewModels)
        {
            if (stripChartViewModels == null)
            {
                return;
            }

            foreach (StripChartViewModel stripChartViewModel in stripChartViewModels)
            {
                // Finds the tile whose DataContext is the same view model instance; only the first
                // match is removed.
                StripChartView stripChartViewToRemove = TileManager.Items.OfType<StripChartView>().FirstOrDefault(s => s.DataContext == stripChartViewModel);
                TileManager.Items.Remove(stripChartViewToRemove);
            }
        }

        private void AddGaugeZones(IEnumerable<GaugeZoneViewModel> gaugeZoneViewModels)
        {
            if (gaugeZoneViewModels == null)
            {
                return;
            }

            foreach (GaugeZoneViewModel gaugeZoneViewModel in gaugeZoneViewModels)
            {
                // The name is built from the current item count, so a zone added while two tiles
                // exist is named StripChartView_2.
                var view = new GaugeZone(gaugeZoneViewModel)
                {
                    Name = "StripChartView_" + TileManager.Items.Count
                };
                view.SizeChanged += GaugeZoneView_SizeChanged;
                gaugeZoneViewModel.Layout.Row = gaugeZoneViewModel.Layout.Row ?? GetNextTileManagerRow();
                // Lets the zone ask to be closed through GaugeZoneViewModel_GaugeZoneClosed;
                // Dispose detaches this handler from every GaugeZone tile still present.
                gaugeZoneViewModel.GaugeZoneClosed += GaugeZoneViewModel_GaugeZoneClosed;

                if (!double.IsNaN(gaugeZoneViewModel.Layout.DesiredHeight) && !double.IsNaN(gaugeZoneViewModel.Layout.DesiredWidth))
                {
                    var tileConstraints = new TileConstraints
                    {
                        PreferredHeight = gaugeZoneViewModel.Layout.DesiredHeight,
                        PreferredWidth = gaugeZoneViewModel.Layout.DesiredWidth
                    };
                    XamTileManager.SetConstraints(view, tileConstraints);
                }

                TileManager.Items.Add(view);
            }
        }

        /// <summary>
        /// Same size write-back as for strip charts, so a reloaded gauge zone gets its last size as
        /// its preferred size.
        /// </summary>
        private void GaugeZoneView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            GaugeZoneViewModel gaugeZoneViewModel = ((GaugeZone)sender).DataContext;
            gaugeZoneViewModel.Layout.DesiredHeight = e.NewSize.Height;
            gaugeZoneViewModel.Layout.DesiredWidth = e.NewSize.Width;
        }

        /// <summary>
        /// Remove the input gauge zones.
        /// </summary>
        /// <param name="gaugeZoneViewModels">The view models of the gauge zones to remove.</param>
        public void RemoveGaugeZones(IEnumerable<GaugeZoneViewModel> gaugeZoneViewModels)
        {
            if (gaugeZoneViewModels == null)
            {
                return;
            }

            foreach (GaugeZoneViewModel gaugeZoneViewModel in gaugeZoneViewModels)
            {
                // Matches by view model reference, as RemoveStripCharts does, and removes only the
                // first matching GaugeZone.
                GaugeZone gaugeZoneToRemove = TileManager.Items.OfType<GaugeZone>().FirstOrDefault(s => s.DataContext == gaugeZoneViewModel);
                TileManager.Items.Remove(gaugeZoneToRemove);
            }
        }


        /// <summary>
        /// Returns one more than the highest Row among tiles that implement IStripChartPaneObject,
        /// treating a null Row as 0, or 0 when there are none. Tiles with rows null and 1 give 2.
        /// </summary>
        private int GetNextTileManagerRow()
        {
            var stripChartPaneObjects = TileManager.Items.OfType<IStripChartPaneObject>();
            if (stripChartPaneObjects.Count() >= 1)
            {
                return stripChartPaneObjects.Max(s => s.Layout.Row.GetValueOrDefault()) + 1;
            }

            return 0;
        }

        /// <summary>
        /// Builds a list with one StripChartData per strip chart tile and one GaugeZoneData per
        /// gauge zone tile, in tile order; other kinds of tile are left out.
        /// </summary>
        public object GetObjectData()
        {
            var toReturn = new List<object>();

            foreach (object tileItem in TileManager.Items)
            {
                if (tileItem is StripChartView stripChart)
                {
                    StripChartViewModel scvm = stripChart.DataContext;

                    var stripChartSeriesDataList = new List<StripChartSeriesData>();

                    foreach (PowerCalSeries series in stripChart.DataContext.PowerCalSeries)
                    {
                        // Series whose PID is not a LorsatixPid are not saved at all, so a chart
                        // can be saved with fewer series than it shows.
                        if (!(series.Pid.Pid is LorsatixPid lorsatixPid))
                        {
                            continue;
                        }

                        // The WPF stroke colour is copied into a System.Drawing colour so
                        // ColorTranslator can write it as #RRGGBB; the alpha channel is not part
                        // of that string.
                        Color color = series.SciChartSeries.Stroke;

                        var stripChartSeriesData = new StripChartSeriesData
                        {
                            Pid = new LorsatixPidData
                            {
                                Name = lorsatixPid.Name,
                                Address = lorsatixPid.ParamAddr.GetValueOrDefault(),
                                Serial = lorsatixPid.SerialNumber,
                                SetName = lorsatixPid.SetName,
                                ColorHex = ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B)),
                                ChartType = DataLogging.Common.PidData.ChartTypes.StripChart
                            }
                        };

                        // A per-series Y axis is saved only when the PID is a BasePidItemViewModel
                        // and the series has a strip chart layout; otherwise YAxis is left unset.
                        if (series.Pid is BasePidItemViewModel basePidItemViewModel && series.StripChartLayout != null)
                        {
                            stripChartSeriesData.YAxis = new StripChartAxisData()
                            {
                                Max = series.StripChartLayout.YAxisMaxValue,
                                Min = series.StripChartLayout.YAxisMinValue,
                                MinorTick = series.StripChartLayout.YAxisMinorTicks,
                                MajorTick = series.StripChartLayout.YAxisMajorTicks,
                                NumDecimals = series.StripChartLayout.NumDecimals
                            };
                        }

                        stripChartSeriesDataList.Add(stripChartSeriesData);
                    }

                    var stripChartData = new StripChartData
                    {
                        Name = stripChart.Name,
                        Serieses = stripChartSeriesDataList.ToArray(),
                        Column = scvm.Layout.Column.GetValueOrDefault(),
                        Row = scvm.Layout.Row.GetValueOrDefault(),
                    };

                    // In single Y axis mode the axis limits are read from the view's
                    // SingleYAxisLayout, not from any series, and the flag is set so the record
                    // says which axis data applies.
                    if (stripChart.DataContext.IsSingleYAxisModeEnabled)
                    {
                        stripChartData.SingleYAxis = new StripChartAxisData()
                        {
                            Max = stripChart.SingleYAxisLayout.YAxisMaxValue,
                            Min = stripChart.SingleYAxisLayout.YAxisMinValue,
                            MinorTick = stripChart.SingleYAxisLayout.YAxisMinorTicks,
                            MajorTick = stripChart.SingleYAxisLayout.YAxisMajorTicks,
                            NumDecimals = stripChart.SingleYAxisLayout.NumDecimals,
                        };

                        stripChartData.IsSingleYAxis = true;
                    }

                    toReturn.Add(stripChartData);
                }
                else if(tileItem is GaugeZone gaugeZone)
                {
                    GaugeZoneViewModel gaugeZoneViewModel = gaugeZone.DataContext;
                    var gaugeZoneGroupData = new List<object>();
                    foreach (GaugeGroupViewModel gaugeGroup in gaugeZone.DataContext.GaugeGroups)
                    {
                        var gaugeZoneGroup = new GaugeZoneGroupData
                        {
                            Column = gaugeGroup.Layout.Column.GetValueOrDefault(),
                            Row = gaugeGroup.Layout.Row.GetValueOrDefault()
                        };

                        foreach (IGaugeItemViewModel gaugeItem in gaugeGroup.GaugeItems)
                        {
                            Color colorARGB = gaugeItem.PidItem.PidColor.Color;
                            System.Drawing.Color color = System.Drawing.Color.FromArgb(colorARGB.A, colorARGB.R, colorARGB.G, colorARGB.B);
                            // Gauges that do not implement ILegacyGaugeToggle keep the default
                            // chart type; for those that do, any IsLegacyGauge value other than
                            // true gives DigitalGauge.
                            var chartType = default(PidData.ChartTypes);
                            if (gaugeItem is ILegacyGaugeToggle legacyGauge)
                            {
                                chartType = legacyGauge.IsLegacyGauge == true ? PidData.ChartTypes.LegacyDigitalGauge : PidData.ChartTypes.DigitalGauge;
                            }

                            // Only Lorsatix PIDs are written, but the group is still added below,
                            // so a group can be saved with no PIDs.
                            if (gaugeItem.PidItem.Pid is LorsatixPid lorsatixPid)
                            {
                                var lorsatixPidData = new LorsatixPidData
                                {
                                    Address = lorsatixPid.ParamAddr.GetValueOrDefault(),
                                    Name = lorsatixPid.Name,
                                    Serial = lorsatixPid.SerialNumber,
                                    SerialText = lorsatixPid.SerialNumber.ToString(),
                                    SetName = lorsatixPid.SetName,
                                    ColorHex = ColorTranslator.ToHtml(color),
                                    ChartType = chartType
                                };

                                gaugeZoneGroup.Pids.Add(lorsatixPidData);
                            }
                        }

                        gaugeZoneGroupData.Add(gaugeZoneGroup);
                    }

                    var gaugeZoneData = new GaugeZoneData
                    {
                        Column = gaugeZoneViewModel.Layout.Column.GetValueOrDefault(),
                        Row = gaugeZoneViewModel.Layout.Row.GetValueOrDefault(),
                        GaugeZoneGroups = gaugeZoneGroupData
                    };

                    toReturn.Add(gaugeZoneData);
                }
            }

            return toReturn;
        }

        /// <summary>
        /// The parameter must be the StripChartView being closed; any other value is logged and the
        /// event is left unhandled. Otherwise the pane view model's command decides, and marking
        /// the event handled stops it routing further.
        /// </summary>
        private void CloseStripChart_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Parameter is StripChartView stripChartView == false)
            {
                Log.Debug("Unexpected parameter to CloseStripChart_CanExecute");
                return;
            }

            if (_isBackwardsCompatibilityModeEnabled)
            {
                return;
            }

            StripChartViewModel stripChartViewModel = stripChartView.DataContext;
            e.CanExecute = _chartPaneViewModel.RemoveStripChartCommand.CanExecute(stripChartViewModel);
            e.Handled = true;
        }

        /// <summary>
        /// Passes the chart's view model to the remove command; the tile itself is removed only if
        /// that changes the view model's collection, through the collection-changed handler.
        /// </summary>
        private void CloseStripChart_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is StripChartView stripChartView == false)
            {
                Log.Debug("Unexpected parameter to CloseStripChart_Executed");
                return;
            }

            StripChartViewModel stripChartViewModel = stripChartView.DataContext;
            _chartPaneViewModel.RemoveStripChartCommand.Execute(stripChartViewModel);
            e.Handled = true;
        }

        /// <summary>
        /// Works like CloseStripChart_CanExecute, but asks the command that removes every chart
        /// except the one given.
        /// </summary>
        private void CloseAllButThisStripCharts_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Parameter is StripChartView stripChartView == false)
            {
                Log.Debug("Unexpected parameter to CloseAllButThisStripCharts_CanExecute");
                return;
            }

            if (_isBackwardsCompatibilityModeEnabled)
            {
                return;
            }

            StripChartViewModel stripChartViewModel = stripChartView.DataContext;
            e.CanExecute = _chartPaneViewModel.RemoveAllButThisStripChartCommand.CanExecute(stripChartViewModel);
            e.Handled = true;
        }

        /// <summary>
        /// The view model of the chart to keep is passed to the command.
        /// </summary>
        private void CloseAllButThisStripCharts_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is StripChartView stripChartView == false)
            {
                Log.Debug("Unexpected parameter to CloseAllButThisStripCharts_Executed");
                return;
            }

            StripChartViewModel stripChartViewModel = stripChartView.DataContext;

            _chartPaneViewModel.RemoveAllButThisStripChartCommand.Execute(stripChartViewModel);

            e.Handled = true;
        }

        private void CloseAllStripCharts_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The parameter is only type-checked, since this command acts on every chart and
            // receives null.
            if (e.Parameter is StripChartView == false)
            {
                Log.Debug("Unexpected parameter to CloseAllStripCharts_CanExecute");
                return;
            }

            if (_isBackwardsCompatibilityModeEnabled)
            {
                return;
            }

            e.CanExecute = _chartPaneViewModel.RemoveAllStripChartCommand.CanExecute(null);
            e.Handled = true;
        }

        private void CloseAllStripCharts_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Requires a StripChartView parameter even though it is not used, so the command
            // behaves the same as the other close commands.
            if (e.Parameter is StripChartView == false)
            {
                Log.Debug("Unexpected parameter to CloseAllStripCharts_Executed");
                return;
            }
            _chartPaneViewModel.RemoveAllStripChartCommand.Execute(null);
            e.Handled = true;
        }

        /// <summary>
        /// This handler does not touch the tiles; the gauge zone tile goes away only if the remove
        /// command changes GaugeZoneViewModels and so triggers RemoveGaugeZones.
        /// </summary>
        private void GaugeZoneViewModel_GaugeZoneClosed(object sender, EventArgs e)
        {
            if (sender is GaugeZoneViewModel gaugeZoneViewModel == false)
            {
                Log.Debug("Unexpected parameter to GaugeZoneViewModel_GaugeZoneClosed");
                return;
            }

            _chartPaneViewModel.RemoveGaugeZoneCommand.Execute(gaugeZoneViewModel);
        }

        /// <summary>
        /// Standard dispose pattern: the managed cleanup runs once, and finalization is suppressed
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Null when the parameterless constructor was used, so there are no
                    // subscriptions to remove.
                    if (_chartPaneViewModel != null)
                    {
                        _chartPaneViewModel.StripChartViewModels_CollectionChanged -= StripChartPaneViewModel_StripChartViewModels_CollectionChanged;
                        _chartPaneViewModel.GaugeZoneViewModels_CollectionChanged -= ChartPaneViewModel_GaugeZoneViewModels_CollectionChanged;
                    }

                    // Each GaugeZone is detached from its view model's close event before tiles
                    // that implement IDisposable are disposed; the control's own DataContext is
                    // disposed last.
                    foreach (object tile in TileManager.Items)
                    {
                        if (tile is GaugeZone gaugeZone && gaugeZone.DataContext != null)
                        {
                            gaugeZone.DataContext.GaugeZoneClosed -= GaugeZoneViewModel_GaugeZoneClosed;
                        }
                        (tile as IDisposable)?.Dispose();
                    }

                    (DataContext as IDisposable)?.Dispose();
                }

                // Set on every call, so a second Dispose does nothing.
                _disposedValue = true;
            }
        }

    }
}
