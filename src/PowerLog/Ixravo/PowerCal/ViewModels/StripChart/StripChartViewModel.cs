/*
 * Backs one strip chart: it holds the plotted series for a set of pids, feeds new acquisition
 * samples into their SciChart data series, and saves or restores the chart's layout. Samples
 * arrive through the current buffer's EntriesCollectionChanged event and are queued. They are then
 * drained in batches of up to 500, grouped by pid, turned into times relative to the controller's
 * start boundary, and appended under one suspended surface update. Each batch may ask the
 * controller to slide its time window forward and may widen a series' Y axis. Layout changes run
 * on UpdateDispatcher, with at most one pending change per series. Adding and removing series
 * keeps each pid's UseCount in step.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Ixravo.PowerCal.ViewModels.Interfaces;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using Ixravo.PowerCal.ViewModels.Pids;
using DataAcquisition.Models;
using SciChart.Charting.Visuals.RenderableSeries;
using System.ComponentModel;
using DataAcquisition.Common;
using UnitConversion.Conversion;
using UnitConversion.DataInteraction;
using System.Threading.Tasks;
using UnitConversion;
using SciChart.Charting.Model.DataSeries;
using System.Collections.Concurrent;
using System.Windows.Threading;
using System.Threading;
using DataLogging.Common.Interfaces;
using DataLogging.Common;
using PowerCal.UI.Controls.Interfaces;

namespace Ixravo.PowerCal.ViewModels.StripChart
{
    public class StripChartViewModel : ObservableObject, IStripChartPaneObject, INotifyCollectionChanged, IDataLogSerializable<StripChartData>, IDisposable
    {
        private DaqBuffer _Data;
        private readonly ObservableCollection<PowerCalSeries> _powerCalSeries;
        private readonly ReadOnlyObservableCollection<PowerCalSeries> _powerCalSeriesObs;
        private bool _isRendering;

        #region Pid Graph Data Update Stuff

        /// <summary>
        /// Hand-off queue between the buffer's change event and the batch drain; samples left over
        /// when a drain stops at its limit wait here for the next event.
        /// </summary>
        private ConcurrentQueue<DaqBuffer.Elem> DataUpdateBuffer { get; } = new();
        /// <summary>
        /// Holds the newest not-yet-applied Y-axis layout for each series; an entry lives here from
        /// the moment a change is requested until ProcessChartLayoutUpdate removes and applies it.
        /// </summary>
        private ConcurrentDictionary<PowerCalSeries, Pids.StripChartLayout> UpdatedChartLayouts { get; } = new();
        public StripChartObjectLayout Layout { get; } = new StripChartObjectLayout();

        // Max width of sliding DAQ view window (2 x 20 seconds from center)
        private readonly TimeSpan DaqWindowWidth = TimeSpan.FromSeconds(40);

        // Always attempt to increase width of DAQ Window to include this much to the right of the latest chart point,
        // regardless if that new point would exceed the normal window threshold.
        private readonly TimeSpan DaqWindowEndPadding = TimeSpan.FromSeconds(5);

        // Only go n milliseconds at a time when sliding the DAQ Window. This has the effect of "easing out" the
        // plotting at the leading edge of the DAQ window.
        private readonly TimeSpan DaqWindowStride = TimeSpan.FromMilliseconds(30);
        #endregion
        /// <summary>
        /// Sets defaults shared by all public constructors: a placeholder parent pane and a
        /// right-aligned single Y axis that auto-ranges once.
        /// </summary>
        private StripChartViewModel()
        {

            this.ParentViewModel = new StripChartPaneViewModel();
            XAxisTitle = "Time";
            SingleYAxis = new NumericAxis()
            {
                Id = "SingleAxis",
                AutoRange = SciChart.Charting.Visuals.Axes.AutoRange.Once,
                AxisAlignment = AxisAlignment.Right,
                AxisTitle = ""
            };
        }
        /// <summary>
        /// Starts with an empty buffer so Data is never null before TryRequestData switches it to
        /// the controller's active buffer.
        /// </summary>
        public StripChartViewModel(DaqController daqController, StripChartPaneViewModel stripChartPaneViewModel, int maxNumberPidsPerStripChart) : this()
        {
            _powerCalSeries = new ObservableCollection<PowerCalSeries>();
            _powerCalSeriesObs = new ReadOnlyObservableCollection<PowerCalSeries>(_powerCalSeries);

            // Dummy Data
            this.Data = new DaqBuffer(Enumerable.Empty<DataAcquisition.Interfaces.IPid>().ToArray());
            this.DaqController = daqController;
            this.ParentViewModel = stripChartPaneViewModel;
            MaxNumberPidsPerStripChart = maxNumberPidsPerStripChart;
        }
        /// <summary>
        /// Rebuilds a saved chart; series whose pid the callback cannot resolve to an existing item
        /// are skipped rather than failing the load.
        /// </summary>
        public StripChartViewModel(DaqController daqController,
            StripChartPaneViewModel stripChartPaneViewModel,
            StripChartData stripChartData,
            int maxNumDecimalsStripChartAxis,
            int maxNumberPidsPerStripChart,
            Func<PidData, IBasePidItemViewModel> GetExistingPidItemViewModelFromPidData) : this(daqController, stripChartPaneViewModel, maxNumberPidsPerStripChart)
        {
            this.Layout.Column = stripChartData.Column;
            this.Layout.Row = stripChartData.Row;
            this.Layout.DesiredHeight = stripChartData.DesiredHeight;
            this.Layout.DesiredWidth = stripChartData.DesiredWidth;

            foreach (var stripSeriesData in stripChartData.Serieses)
            {
                var pidItem = GetExistingPidItemViewModelFromPidData(stripSeriesData.Pid);
                if (pidItem != null)
                {
                    var maxNumDecimals = maxNumDecimalsStripChartAxis;
                    // Caps saved precision at the configured maximum, e.g. a saved 6 decimals with
                    // a maximum of 4 becomes 4.
                    var numDecimals = stripSeriesData.YAxis.NumDecimals > maxNumDecimals ? maxNumDecimals : stripSeriesData.YAxis.NumDecimals;

                    var layout = new Ixravo.PowerCal.ViewModels.Pids.StripChartLayout()
                    {
                        YAxisMajorTicks = stripSeriesData.YAxis.MajorTick,
                        YAxisMinorTicks = stripSeriesData.YAxis.MinorTick,
                        YAxisMaxValue = stripSeriesData.YAxis.Max,
                        YAxisMinValue = stripSeriesData.YAxis.Min,
                        NumDecimals = numDecimals
                    };

                    var series = new PowerCalSeries(pidItem, layout);

                    // Goes through AddPidSeries so restored series are subscribed and counted in
                    // UseCount exactly like series added at run time.
                    this.AddPidSeries(series);
                }
            }

            // The single-axis layout is only rebuilt when the saved chart used it; otherwise
            // SingleYAxisLayout stays null.
            if (stripChartData.IsSingleYAxis)
            {
                IsSingleYAxisModeEnabled = true;
                var maxNumDecimals = maxNumDecimalsStripChartAxis;
                var numDecimals = stripChartData.SingleYAxis.NumDecimals > maxNumDecimals ? maxNumDecimals : stripChartData.SingleYAxis.NumDecimals;

                var layout = new Ixravo.PowerCal.ViewModels.Pids.StripChartLayout()
                {
                    YAxisMajorTicks = stripChartData.SingleYAxis.MajorTick,
                    YAxisMinorTicks = stripChartData.SingleYAxis.MinorTick,
                    YAxisMaxValue = stripChartData.SingleYAxis.Max,
                    YAxisMinValue = stripChartData.SingleYAxis.Min,
                    NumDecimals = numDecimals
                };

                SingleYAxisLayout = layout;
            }
        }

        public Dispatcher UpdateDispatcher { get; set; }

        public DaqBuffer Data
        {
            get
            {
                return _Data;
            }
            // Moves the EntriesCollectionChanged subscription from the old buffer to the new one,
            // so only the current buffer feeds this chart; assigning the same buffer again does
            // nothing.
            set
            {
                if (value != _Data)
                {
                    if (_Data is ObservableDaqBuffer oldBuffer)
                    {
                        oldBuffer.EntriesCollectionChanged -= Data_EntriesCollectionChanged;
                    }

                    _Data = value;

                    if (value is ObservableDaqBuffer newBuffer)
                    {
                        newBuffer.EntriesCollectionChanged += Data_EntriesCollectionChanged;
                    }

                    OnPropertyChanged(nameof(Data));
                }
            }
        }
        public StripChartPaneViewModel ParentViewModel { get; set; }
        public StripChartMasterViewModel MasterViewModel => ParentViewModel.ParentViewModel;
        public string XAxisTitle { get; set; }
        public bool IsSingleYAxisModeEnabled { get; set; }
        public IAxis SingleYAxis { get; set; }
        public StripChartLayout SingleYAxisLayout { get; set; }

        public PowerCalSeries? SelectedPidSeries => PowerCalSeries.Where(s => s.Pid.IsSelected).FirstOrDefault();

        public ReadOnlyObservableCollection<PowerCalSeries> PowerCalSeries => _powerCalSeriesObs;

        public IEnumerable<IRenderableSeries> SelectedSeries
        {
            // Maps selected pids to their SciChart series, in the order of PowerCalSeries.
            get => PowerCalSeries.Where(s => s.Pid.IsSelected)?.Select(s => s.SciChartSeries) ?? Enumerable.Empty<IRenderableSeries>();

            // Marks a pid selected exactly when its SciChart series is in the given set; a null or
            // empty set clears every selection.
            set
            {
                foreach (var powerCalSeries in PowerCalSeries)
                {
                    powerCalSeries.Pid.IsSelected = value?.Any(s => s == powerCalSeries.SciChartSeries) ?? false;
                }
            }
        }
        public int MaxNumberPidsPerStripChart { get; set; }
        public event NotifyCollectionChangedEventHandler? CollectionChanged;

        public double SeriesIntervalTime { get; set; }
        /// <summary>
        /// Same streaming test that RequestTimeAxisScrollIfNeeded uses to decide whether to slide
        /// the window.
        /// </summary>
        public bool IsPlaying => DaqController.ActiveBuffer?.DaqObservable?.IsDataStreamingActive == true;
        public bool IsRendering
        {
            get => _isRendering;
            set => SetProperty(ref _isRendering, value);
        }

        public DaqController DaqController { get; }
        /// <summary>
        /// Lowers each series' pid UseCount without emptying the collection; Dispose relies on this
        /// to release the counts taken in AddPidSeries.
        /// </summary>
        public void ClearSerieses()
        {
            foreach (var pcSeries in PowerCalSeries)
            {
                pcSeries.Pid.UseCount--;
            }
        }
        /// <summary>
        /// Returns false when there is no active buffer; when the active buffer carries the pid, it
        /// becomes Data, which also moves the change subscription onto it.
        /// </summary>
        public bool TryRequestData(DataAcquisition.Interfaces.IPid pid)
        {
            var buffer = DaqController.ActiveBuffer;
            if (buffer == null)
            {
                return false;
            }

            var result = buffer.Pids.Contains(pid);

            if (result)
            {
                Data = DaqController.ActiveBuffer;
            }

            return result;
        }
        protected void NotifyNewData(IList newItems)
        {
            CollectionChanged?.Invoke(this, new StripChartCollectionChangedEventArgs(newItems));
        }

        /// <summary>
        /// Subscribes to the pid so selection changes refresh SelectedSeries, and raises UseCount;
        /// Remove undoes both.
        /// </summary>
        public void AddPidSeries(PowerCalSeries powerCalSeries)
        {
            _powerCalSeries.Add(powerCalSeries);
            powerCalSeries.Pid.PropertyChanged += Pid_PropertyChanged;
            powerCalSeries.Pid.UseCount++;
        }

        /// <summary>
        /// Only IsSelected changes matter here; they re-raise SelectedSeries so bound chart
        /// selection follows the pid items.
        /// </summary>
        private void Pid_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IBasePidItemViewModel.IsSelected))
            {
                OnPropertyChanged(nameof(SelectedSeries));
            }
        }

        public void Remove(PowerCalSeries powerCalSeriesToRemove)
        {
            powerCalSeriesToRemove.Pid.UseCount--;
            powerCalSeriesToRemove.Pid.PropertyChanged -= Pid_PropertyChanged;
            _powerCalSeries.Remove(powerCalSeriesToRemove);
        }
        public void RemoveAllButSelected(PowerCalSeries powerCalSeriesToKeep)
        {
            // Iterates a copy because Remove mutates the collection being walked.
            foreach (var cpcSeries in _powerCalSeries.ToList())
            {
                if (cpcSeries != powerCalSeriesToKeep)
                {
                    Remove(cpcSeries);
                }
            }
        }
        public void RemoveAllPidSeries()
        {
            foreach (var cpcSeries in _powerCalSeries.ToList())
            {
                Remove(cpcSeries);
            }

        }

        /// <summary>
        /// Reads a snapshot of one pid's samples off the calling thread, keyed by time of day minus
        /// logStart and converted to the requested measurement system; samples with equal keys keep
        /// the last value.
        /// </summary>
        public async Task<SortedDictionary<TimeSpan, double>> GetSeriesData(DataAcquisition.Interfaces.IPid pid, TimeSpan logStart, UnitConversion.Unit.MeasurementSystem displayAsUnit)
        {
            SortedDictionary<TimeSpan, double> orderedValues = new SortedDictionary<TimeSpan, double>();

            // Locates the pid's column by comparing hash codes; no match gives -1, which is passed
            // on as is.
            var pidIndex = Data.Pids.ToList().FindIndex(p => p.GetHashCode().Equals(pid.GetHashCode()));

            await Task.Run(() =>
            {
                foreach (var entry in Data.GetSortedDataSnapshot(pidIndex))
                {
                    var graphTimestamp = entry.Timestamp.TimeOfDay - logStart;
                    var unit = (pid as DataAcquisition.Common.Interfaces.IPowerCalPid)!.Unit;
                    var dataValue = _unitConversionCore.ConvertValueToDesiredMeasurementSystemUnit(displayAsUnit, entry.Value, unit);

                    orderedValues[graphTimestamp] = dataValue;
                }
            });

            return orderedValues;
        }

        /// <summary>
        /// Add keeps only samples for pids plotted here and queues them, returning early if none
        /// match; Reset empties every series' points; in all other cases the queue is then drained.
        /// </summary>
        private void Data_EntriesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var newDataEntries = e.NewItems?.Cast<DaqBuffer.Elem>().Where(elem => PowerCalSeries.Any(s => s.Pid.Pid == elem.Pid));

                    if (!newDataEntries?.Any() ?? true) { return; }

                    foreach (var elem in newDataEntries ?? Enumerable.Empty<DaqBuffer.Elem>())
                    {
                        DataUpdateBuffer.Enqueue(elem);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    foreach (var series in PowerCalSeries)
                    {
                        series.XyDataSeries.Clear();
                    }
                    break;
            }

            ProcessDataUpdatesFromBuffer();
        }

        private void ProcessDataUpdatesFromBuffer()
        {
            // Batch data updates into a dictionary for quick access to all new points for each associated series
            var updatesBySourcedPid = new Dictionary<DataAcquisition.Interfaces.IPid, List<DaqBuffer.Elem>>();
            var latestTimestamp = DateTime.MinValue;

            // At most 500 samples are taken per call to bound the work per event; the count check
            // and TryDequeue together stop the loop once the queue is empty.
            for (int dequeueCount = 0; dequeueCount < 500 && DataUpdateBuffer.Count > 0; dequeueCount++)
            {
                if (DataUpdateBuffer.TryDequeue(out var dataUpdate))
                {
                    if (!updatesBySourcedPid.TryGetValue(dataUpdate.Pid, out var updatedDataForPid))
                    {
                        updatedDataForPid = new List<DaqBuffer.Elem>();
                        updatesBySourcedPid[dataUpdate.Pid] = updatedDataForPid;
                    }

                    updatedDataForPid.Add(dataUpdate);
                    // Tracks the newest sample across all pids; it drives the window scroll, not
                    // any single series.
                    latestTimestamp = latestTimestamp < dataUpdate.Timestamp ? dataUpdate.Timestamp : latestTimestamp;
                }
            }

            var chartUpdateRecords = new List<ChartUpdateRecord>();
            foreach (var keyPid in updatesBySourcedPid.Keys)
            {
                // Samples for a pid no longer plotted are dropped at this point.
                if (_powerCalSeries.SingleOrDefault(s => s.Pid.Pid == keyPid) is PowerCalSeries series)
                {
                    var updatesForSeries = updatesBySourcedPid[keyPid];
                    var timestamps = new TimeSpan[updatesForSeries.Count];
                    var values = new double[updatesForSeries.Count];
                    var metadata = new SelectedPointMetadata[updatesForSeries.Count];

                    for (int i = 0; i < updatesForSeries.Count; i++)
                    {
                        var update = updatesForSeries[i];
                        // X values are offsets from the master controller's start boundary, e.g. a
                        // sample 12.5 s after the boundary plots at 12.5 s.
                        timestamps[i] = update.Timestamp - MasterViewModel.DaqController.StartBoundary;
                        values[i] = update.Value;
                        metadata[i] = new SelectedPointMetadata() { IsSelected = false };
                    }

                    // Compares the current axis against the buffer's overall min and max for this
                    // pid, not just this batch; null means no rescale is needed.
                    var updatedLayout = ScaleAxesIfNeeded(series?.StripChartLayout, Data.Min(keyPid), Data.Max(keyPid));

                    chartUpdateRecords.Add(new ChartUpdateRecord(series.XyDataSeries, timestamps, values, metadata, updatedLayout, series));
                }
            }

            // Nothing scrolls or redraws when no queued sample belonged to a plotted series.
            if (!chartUpdateRecords.Any())
            {
                return;
            }

            // If the latest incoming/most recent Daq timestamp is:
            // 1. Within the Daq Window threshold,
            // 2. Outside of reported window (i.e. Daq view falls behind the event horizon of the received data), or
            // 3. New event horizon exceeds width
            // where the Daq window threshold is any point between the end of the window and n seconds from the end of the window,
            // then we will request a shift to bring the Daq view up to the data event horizon.
            RequestTimeAxisScrollIfNeeded(latestTimestamp - DaqController.StartBoundary);

            // Finally, publish the new data updates to the chart using the SciChart suspend/resume pattern
            PostDataUpdatesToUi(chartUpdateRecords);
        }

        /// <summary>
        /// Slides the controller's window so its end sits one stride plus the end padding past the
        /// newest sample.
        /// </summary>
        private void RequestTimeAxisScrollIfNeeded(TimeSpan positionOfLatestElement)
        {
            // Skip window adjustment if we're not in live data streaming mode
            if (DaqController.ActiveBuffer?.DaqObservable?.IsDataStreamingActive != true)
            {
                return;
            }

            // Triggers when the newest sample is within 5 s of the window end, before the window
            // start, or the window is wider than 40 s; e.g. window 10–45 s and newest 50 s
            // triggers because 50 ≥ 40.
            if (positionOfLatestElement >= DaqController.WindowEnd.Add(-DaqWindowEndPadding)
                || positionOfLatestElement < DaqController.WindowStart
                || DaqController.WindowEnd - DaqController.WindowStart > DaqWindowWidth)
            {
                // Increment the window to the latest data (i.e. the event horizon), plus a little bit.
                // We want to use a little padding to help create a "smooth" scrolling effect.
                var addedPadding = positionOfLatestElement.Add(DaqWindowStride).Add(DaqWindowEndPadding);
                // For newest 50 s: end = 50 + 0.03 + 5 = 55.03 s and start = 55.03 − 40 = 15.03 s,
                // keeping the window exactly 40 s wide.
                var newDaqWindowStart = addedPadding.Add(-DaqWindowWidth);

                // Ensure that the Daq window doesn't go negative.
                if (newDaqWindowStart < TimeSpan.Zero)
                {
                    // For newest 30 s the start would be −4.97 s, so the window is pinned to 0–40
                    // s instead.
                    newDaqWindowStart = TimeSpan.Zero;
                    addedPadding = newDaqWindowStart.Add(DaqWindowWidth);
                }

                DaqController.RequestDaqWindowChange(newDaqWindowStart, addedPadding);
            }
        }

        private void PostDataUpdatesToUi(IEnumerable<ChartUpdateRecord> chartUpdateRecords)
        {
            // Suspends redraw on the first series' surface until the method returns, so every
            // append in the batch renders once; with no series or no surface nothing is suspended.
            using var updateSuspender = _powerCalSeries.FirstOrDefault()?.XyDataSeries.ParentSurface?.SuspendUpdates();
            // Pending axis changes are applied inside the same suspension so they render together
            // with the new points.
            ParentViewModel?.ParentViewModel?.ProcessPendingAxisUpdate();

            foreach (var chartRecord in chartUpdateRecords)
            {
                try
                {
                    // A failed append drops only that series' points for this batch; its layout
                    // request below still runs.
                    chartRecord.Series.Append(chartRecord.Timestamps, chartRecord.Values, chartRecord.Metadata);
                }
                catch (Exception) { /* Silently ignore this frame */ }

                // Check if we need to update the graph due to the update we just appended
                // If we need to update, schedule an exclusive background task that only allows 1 pending update per chart
                if (chartRecord.PowerCalSeries != null && chartRecord.UpdatedLayout != null)
                {
                    RequestChartLayoutUpdate(chartRecord.PowerCalSeries, chartRecord.UpdatedLayout);
                }
            }
        }

        /// <summary>
        /// AddOrUpdate's update callback runs only when an entry for this series already exists,
        /// meaning a dispatched apply has not yet consumed it; the newer layout then replaces it
        /// and no second apply is scheduled.
        /// </summary>
        private void RequestChartLayoutUpdate(PowerCalSeries pCalSeries, Pids.StripChartLayout updatedLayout)
        {
            // Allow only one pending update otherwise the resultant externally visible behavior doesn't reflect the desired
            // underlying data state. We do this within an AddOrUpdate factory so that we arrive at this point with the latest
            // layout for this chart.
            var updateTaskIsPending = false;
            UpdatedChartLayouts.AddOrUpdate(
                pCalSeries,
                updatedLayout,
                (seriesToUpdate, staleLayout) =>
                {
                    updateTaskIsPending = true;
                    return updatedLayout;
                });

            if (!updateTaskIsPending)
            {
                // Dispatcher.Invoke runs the apply on the dispatcher's thread and blocks until it
                // finishes; with no dispatcher set, the entry stays stored and later requests only
                // overwrite it.
                UpdateDispatcher?.Invoke(DispatcherPriority.Background, new Action(() => ProcessChartLayoutUpdate(pCalSeries)));
            }
        }

        private void ProcessChartLayoutUpdate(PowerCalSeries series)
        {
            // Let the background thread win.
            if (Thread.CurrentThread != UpdateDispatcher!.Thread)
            {
                return;
            }

            // Removing the entry reopens scheduling, so the next request for this series
            // dispatches a fresh apply.
            if (UpdatedChartLayouts.TryRemove(series, out var chartLayout))
            {
                series.SetStripChartLayout(chartLayout);
            }
        }

        /// <summary>
        /// Widens the Y range once data enters the outer 10% band at either end and returns null
        /// when no change is needed. E.g. axis 0–100 has bands 0–10 and 90–100; dataMin 5 gives
        /// newMin = 0 − (10 − 5 + 0.001) = −5.001, and dataMax 95 gives newMax = 100 + (95 − 90 +
        /// 0.001) = 105.001.
        /// </summary>
        private static StripChartLayout? ScaleAxesIfNeeded(StripChartLayout? currentLayout, double dataMin, double dataMax)
        {
            StripChartLayout updatedLayout = null;

            if (currentLayout != null)
            {
                // Arbitrary padding factor, will posit that a 10% padding factor is a sane value.
                // This means that when we reach this point in the graph on either end, we rescale.
                var singleSidePadding = (currentLayout.YAxisMaxValue - currentLayout.YAxisMinValue) * 0.1;
                var updatedMin = currentLayout.YAxisMinValue + singleSidePadding;
                var updatedMax = currentLayout.YAxisMaxValue - singleSidePadding;
                var layoutWasUpdated = false;

                // Starting from the wider of axis and data means a value already outside the axis
                // is covered before the extra margin is added.
                var newMin = System.Math.Min(currentLayout.YAxisMinValue, dataMin);
                var newMax = System.Math.Max(currentLayout.YAxisMaxValue, dataMax);

                // Also add 1mV of padding to account for datafile min/max truncation.
                // I.e. the min/max values which record axes are initialized to are truncated, so we end up with
                // correct layouts but which lacked sufficent padding. So we add a small value to get around this.
                if (dataMin < updatedMin)
                {
                    newMin -= updatedMin - dataMin + 0.001;
                    layoutWasUpdated = true;
                }
                if (dataMax > updatedMax)
                {
                    newMax += dataMax - updatedMax + 0.001;
                    layoutWasUpdated = true;
                }

                if (layoutWasUpdated)
                {
                    updatedLayout = new Pids.StripChartLayout()
                    {
                        NumDecimals = currentLayout.NumDecimals,
                        YAxisMajorTicks = currentLayout.YAxisMajorTicks,
                        YAxisMinorTicks = currentLayout.YAxisMinorTicks,
                        YAxisMaxValue = newMax,
                        YAxisMinValue = newMin
                    };
                }
            }

            return updatedLayout;
        }
        /// <summary>
        /// Series that return no saved data are left out; a missing row or column is saved as 0.
        /// </summary>
        public StripChartData GetObjectData()
        {
            List<StripChartSeriesData> serieses = new List<StripChartSeriesData>();

            foreach (PowerCalSeries series in PowerCalSeries)
            {
                var seriesData = series.GetObjectData();
                if (seriesData != null)
                {
                    serieses.Add(seriesData);
                }
            }

            var scsd = new StripChartData()
            {
                Serieses = serieses.ToArray(),
                Column = Layout.Column ?? 0,
                Row = Layout.Row ?? 0,
                DesiredHeight = Layout.DesiredHeight,
                DesiredWidth = Layout.DesiredWidth,
            };

            // The single-axis block is only written when that mode is on, matching the constructor
            // that reads it back only when IsSingleYAxis is set.
            if (IsSingleYAxisModeEnabled)
            {
                scsd.SingleYAxis = new StripChartAxisData()
                {
                    Max = SingleYAxisLayout.YAxisMaxValue,
                    Min = SingleYAxisLayout.YAxisMinValue,
                    MinorTick = SingleYAxisLayout.YAxisMinorTicks,
                    MajorTick = SingleYAxisLayout.YAxisMajorTicks,
                    NumDecimals = SingleYAxisLayout.NumDecimals
                };
                scsd.IsSingleYAxis = true;
            }

            return scsd;
        }

        #region IDisposable
        private bool _disposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unhooks from the buffer, drops CollectionChanged listeners, and releases pid use counts;
        /// the flag keeps a second Dispose from repeating this.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Manual release of managed resources.
                    if (Data is ObservableDaqBuffer oldBuffer)
                    {
                        oldBuffer.EntriesCollectionChanged -= Data_EntriesCollectionChanged;
                    }
                    CollectionChanged = null;
                    ClearSerieses();
                }
            }
            _disposed = true;
        }
        #endregion

        /// <summary>
        /// One conversion core is shared by every instance and used only by GetSeriesData.
        /// </summary>
        private static readonly UnitConversion.Conversion.UnitConversionCore _unitConversionCore = new(new CachedUnitConversionDataContext());
    }
}
