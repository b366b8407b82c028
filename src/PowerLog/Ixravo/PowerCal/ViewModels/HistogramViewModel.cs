/*
 * Turns buffered data-acquisition samples into a two-dimensional grid for a WPF view. Each sample
 * of the Z-axis PID goes into the histogram cell picked by the X and Y PID values closest to it in
 * time. Each cell is then reduced to one number by the selected calculation over the StartTime to
 * CurrentTime window. New Z samples are pulled from the active buffer in increments, the grid is
 * computed off the UI thread, and the results are copied into a DataTable on the dispatcher thread
 * together with the overall minimum and maximum. Every change of buffer, axis PID or listening
 * state goes through UpdateCriticalState under one lock, which first detaches the event handlers
 * and clears the table; StartListening must then be called to resubscribe and rebuild.
 */
using Index = UtilsStd.Index;
using Common;
using DataAcquisition.Common;
using DataAcquisition.Interfaces;
using DataAcquisition.Models;
using DataAcquisition.Models.Histograms;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using PowerCal.Interfaces;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Maps;
using Ixravo.PowerCal.ViewModels.Support;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using UnitConversion.Conversion;

namespace Ixravo.PowerCal.ViewModels
{
    public class HistogramViewModel : NotifyingBase, IBaseItemViewModel, IDisposable
    {
        #region Fields

        /// <summary>
        /// Shared by all instances to build unit-based display formats. It stays null when the
        /// static constructor fails, and GetDisplayFormat then returns null for every PID.
        /// </summary>
        private static UnitConversionCore _unitConversions;

        private DaqController _DaqController;

        /// <summary>
        /// The reduction applied to the Z values of one cell. CalculationTypeIndex swaps it, and
        /// CalculateTableValues and HandleCellDataChanged call it.
        /// </summary>
        private CalculationDelagate _calculation;

        private SelectionInformation _CurrentSelection;
        /// <summary>
        /// Holds the value of the selected cell while exactly one cell is selected; it is null when
        /// that cell holds DBNull.
        /// </summary>
        private double? firstSelectedCell = null;
        private string _sDisplayFormat;
        private string _sXAxisDisplayFormat;
        private string _sYAxisDisplayFormat;

        private ObservableDaqBuffer _activeBuffer;
        /// <summary>
        /// StartTime and CurrentTime reset these two fields directly to MaxValue/MinValue
        /// sentinels, with no change notification, when the time window shrinks.
        /// </summary>
        private double _dMinValue;
        private double _dMaxValue;
        /// <summary>
        /// Has one column per X range and one row per Y range, and is rebuilt by
        /// ResetCalculatedDataTable and filled by UpdateDisplayData on the dispatcher thread.
        /// </summary>
        private DataTable _calculatedHistographDataTable;
        private readonly Histogram _histogramData;
        /// <summary>
        /// These two fields bound the time window used to reduce each cell. A null on either side
        /// widens that side to the full range in CalculateTableValues.
        /// </summary>
        private DateTime? _startTime;
        private DateTime? _currentTime;

        private ObservableCollection<CalculationType> _calculationTypesList;
        private int _iCalculationTypeIndex;

        private bool _isHeatMapEnabled;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// The data rendering and calulations will be performed on a separate thread.  Provide that
        /// method with the dispatcher for the destination WPF thread.
        /// </summary>
        public HistogramViewModel(Dispatcher updateDispatcher)
        {
            // The dispatcher must belong to the thread that owns the bound views, because
            // ResetCalculatedDataTable and UpdateDisplayData only do their work on that thread.
            UpdateDispatcher = updateDispatcher;
            _activeBuffer = null;

            _calculatedHistographDataTable = new DataTable();
            // Both times start at MinValue rather than null. The first buffer start time therefore
            // compares as later and resets the min/max sentinels.
            _startTime = DateTime.MinValue;
            _currentTime = DateTime.MinValue;
            _histogramData = new Histogram();

            _calculationTypesList = new ObservableCollection<CalculationType>();
            _isHeatMapEnabled = true;

            // If the locator yields no controller, StartListening never subscribes to controller
            // property changes.
            _DaqController = DILocator.Instance.One<DataAcquisition.Common.DaqController>();

            // The insertion order defines the CalculationTypeIndex values: 0 Average, 1 Count, 2
            // Last Value, 3 Maximum, 4 Minimum.
            _calculationTypesList.Add(new CalculationType("Average", BasicHistogramCalculations.CalculateAverage));
            _calculationTypesList.Add(new CalculationType("Count", BasicHistogramCalculations.CalculateCount));
            _calculationTypesList.Add(new CalculationType("Last Value", BasicHistogramCalculations.CalculateLastValue));
            _calculationTypesList.Add(new CalculationType("Maximum", BasicHistogramCalculations.CalculateMax));
            _calculationTypesList.Add(new CalculationType("Minimum", BasicHistogramCalculations.CalculateMin));

            // The default reduction is the first entry, Average, which keeps _calculation in step
            // with index 0.
            _calculation = _calculationTypesList[0].CalculationMethod;
            _iCalculationTypeIndex = 0;
        }

        static HistogramViewModel()
        {
            _unitConversions = null;
            // A failure to build the conversion core is swallowed, so display formats are then
            // null for every PID and the axis labels use two decimals.
            try
            {
                _unitConversions = new UnitConversionCore(new UnitConversion.DataInteraction.CachedUnitConversionDataContext());
            }
            catch (Exception)
            {
            }
        }

        #endregion Constructor

        #region Properties

        public string Name
        {
            get
            {
                // The getter adds a prefix that the setter does not strip: setting "Load" and then
                // reading gives "Histogram: Load".
                return $"Histogram: {HistogramData.Name}";
            }
            set
            {
                if (HistogramData.Name != value)
                {
                    HistogramData.Name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string DisplayFormat
        {
            get { return _sDisplayFormat; }
            set
            {
                if (_sDisplayFormat != value)
                {
                    _sDisplayFormat = value;
                    OnPropertyChanged(nameof(DisplayFormat));
                }
            }
        }

        public SelectionInformation CurrentSelection
        {
            get => _CurrentSelection;
            set
            {
                _CurrentSelection = value;

                // Only a single-cell selection refreshes FirstSelectedCell. With zero or several
                // cells selected, the previous value stays.
                if (_CurrentSelection.SelectedIndexes.Count() == 1)
                {
                    SetFirstSelectedCell(_CurrentSelection.SelectedIndexes.ToList()[0]);
                }


                OnPropertyChanged(nameof(CurrentSelection));
            }
        }

        public double? FirstSelectedCell
        {
            get { return firstSelectedCell; }
            protected set
            {
                firstSelectedCell = value;
                OnPropertyChanged(nameof(FirstSelectedCell));
            }
        }

        public string XAxisDisplayFormat
        {
            get { return _sXAxisDisplayFormat; }
            set
            {
                if (_sXAxisDisplayFormat != value)
                {
                    _sXAxisDisplayFormat = value;
                    OnPropertyChanged(nameof(XAxisDisplayFormat));
                }
            }
        }

        public string YAxisDisplayFormat
        {
            get { return _sYAxisDisplayFormat; }
            set
            {
                if (_sYAxisDisplayFormat != value)
                {
                    _sYAxisDisplayFormat = value;
                    OnPropertyChanged(nameof(YAxisDisplayFormat));
                }
            }
        }

        public ObservableDaqBuffer ActiveBuffer
        {
            get { return _activeBuffer; }
            set
            {
                // This is a reference comparison, so assigning the same buffer again does nothing,
                // even if its contents have changed.
                if (!Object.ReferenceEquals(_activeBuffer, value))
                {
                    // The lambda runs inside UpdateCriticalState after the old buffer's handler
                    // has been removed. Setting StartTime and CurrentTime then triggers UpdateData
                    // against the new buffer, and a null buffer gives MinValue for both.
                    Action setActiveBuffer = () =>
                    {
                        _activeBuffer = value;
                        var timeValue = _activeBuffer?.StartTime ?? DateTime.MinValue;
                        StartTime = timeValue;
                        CurrentTime = timeValue;
                    };

                    // Neither flag is set, so after the swap the handlers stay detached and the
                    // table stays cleared until StartListening runs again.
                    UpdateCriticalState(false, false, setActiveBuffer);
                    OnPropertyChanged(nameof(ActiveBuffer));
                }
            }
        }

        public double MinValue
        {
            get => _dMinValue;
            private set
            {
                if (_dMinValue != value)
                {
                    _dMinValue = value;
                    OnPropertyChanged(nameof(MinValue));
                }
            }
        }

        public double MaxValue
        {
            get => _dMaxValue;
            private set
            {
                if (_dMaxValue != value)
                {
                    _dMaxValue = value;
                    OnPropertyChanged(nameof(MaxValue));
                }
            }
        }

        public DataTable CalculatedData
        {
            get { return _calculatedHistographDataTable; }
        }

        public Histogram HistogramData => _histogramData;

        public DateTime? StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                if (_startTime != value)
                {
                    // Lifting the window start can drop the samples that set the old extremes, so
                    // min/max go back to sentinels that UpdateDisplayData overwrites. If either
                    // time is null, the comparison is false and nothing is reset.
                    if (value > _startTime)
                    {
                        _dMinValue = double.MaxValue;
                        _dMaxValue = double.MinValue;
                    }
                    _startTime = value;
                    // UpdateData returns a Task that is not awaited here, so the refresh finishes
                    // later on the dispatcher.
                    UpdateData();
                    OnPropertyChanged(nameof(StartTime));
                }
            }
        }

        public DateTime? CurrentTime
        {
            get
            {
                return _currentTime;
            }
            set
            {
                if (_currentTime != value)
                {
                    // Moving the cursor back shrinks the window from the other end and needs the
                    // same reset. Moving it forward keeps the previous min/max.
                    if (value < _currentTime)
                    {
                        _dMinValue = double.MaxValue;
                        _dMaxValue = double.MinValue;
                    }
                    _currentTime = value;
                    UpdateData();
                    OnPropertyChanged(nameof(CurrentTime));
                }
            }
        }

        public IPid XAxisPid
        {
            get => _histogramData.XAxis.Pid;
            set
            {
                // An axis change detaches the listeners and clears the table the same way
                // ActiveBuffer does. StartListening then empties the histogram store and
                // recomputes the display formats for the new PID.
                if (!Object.ReferenceEquals(_histogramData.XAxis.Pid, value))
                {
                    Action modifier = () =>
                    {
                        _histogramData.XAxis.Pid = value;
                    };

                    UpdateCriticalState(false, false, modifier);
                    OnPropertyChanged(nameof(XAxisPid));
                }
            }
        }

        public IPid YAxisPid
        {
            get => _histogramData.YAxis.Pid;
            set
            {
                if (!Object.ReferenceEquals(_histogramData.YAxis.Pid, value))
                {
                    Action modifier = () =>
                    {
                        _histogramData.YAxis.Pid = value;
                    };

                    UpdateCriticalState(false, false, modifier);
                    OnPropertyChanged(nameof(YAxisPid));
                }
            }
        }

        public IPid ZAxisPid
        {
            get => _histogramData.Pid;
            set
            {
                if (!Object.ReferenceEquals(_histogramData.Pid, value))
                {
                    Action modifier = () =>
                    {
                        _histogramData.Pid = value;
                    };

                    UpdateCriticalState(false, false, modifier);
                    OnPropertyChanged(nameof(ZAxisPid));
                }
            }
        }

        public IEnumerable<string> XAxisValues
        {
            get
            {
                // Each label shows the upper end of its range. A null format falls back to two
                // decimals, so a range of 0 to 12.5 shows "12.50".
                return _histogramData.XAxis.Ranges.Select(x => string.Format(XAxisDisplayFormat ?? "{0:F2}", x.End));
            }
        }

        public IEnumerable<string> YAxisValues
        {
            get
            {
                return _histogramData.YAxis.Ranges.Select(x => string.Format(YAxisDisplayFormat ?? "{0:F2}", x.End));
            }
        }

        public IList<CalculationType> CalculationTypes
        {
            get { return _calculationTypesList; }
        }

        public int CalculationTypeIndex
        {
            get { return _iCalculationTypeIndex; }
            set
            {
                // Out-of-range indexes throw rather than being clamped; with the list built in the
                // constructor, the valid indexes are 0 to 4.
                if ((value < 0) || (value >= _calculationTypesList.Count))
                {
                    throw new IndexOutOfRangeException("Invalid calculation type index");
                }

                if ((_iCalculationTypeIndex != value) && (_iCalculationTypeIndex < _calculationTypesList.Count))
                {
                    _iCalculationTypeIndex = value;
                    // Switching the reduction recomputes every cell through UpdateData, whose Task
                    // is not awaited here.
                    _calculation = _calculationTypesList[_iCalculationTypeIndex].CalculationMethod;
                    UpdateData();
                    OnPropertyChanged(nameof(CalculationTypeIndex));
                }
            }
        }

        public bool IsHeatMapEnabled
        {
            get { return _isHeatMapEnabled; }
            set
            {
                // The value is only stored and notified; nothing else in this class reads it.
                if (_isHeatMapEnabled != value)
                {
                    _isHeatMapEnabled = value;
                    OnPropertyChanged(nameof(IsHeatMapEnabled));
                }
            }
        }

        public string Description
        {
            get { return "A grid data based on data logging values whose values are proportional to the frequency of the logged value."; }
        }

        /// <summary>
        /// Provides the dispatcher for the destination WPF thread.  This is necessary since some
        /// UI aspects need to be updated on the UI thread.
        /// </summary>
        public Dispatcher UpdateDispatcher { get; }

        #endregion Properties

        #region Inner Class

        public class CalculationType
        {
            public CalculationType(string psName, CalculationDelagate pCalcMethod)
            {
                Name = psName;
                CalculationMethod = pCalcMethod;
            }

            public string Name { get; set; }
            public CalculationDelagate CalculationMethod { get; set; }
        }

        /// <summary>
        /// Reduces the Z values of one cell to a single number. UpdateDisplayData stores a NaN
        /// result as an empty (DBNull) cell.
        /// </summary>
        public delegate double CalculationDelagate(IEnumerable<double> pValues);

        #endregion Inner Class

        #region Methods

        /// <summary>
        /// Scans every cell and skips NaN. For cells {3, NaN, 7} it returns (3, 7). If every cell
        /// is NaN, the result stays (double.MaxValue, double.MinValue), so the min is above the
        /// max.
        /// </summary>
        private (double, double) CalculateMinMax(double[,] cellValues)
        {
            double newMinValue = double.MaxValue;
            double newMaxValue = double.MinValue;

            foreach (var cellValue in cellValues)
            {
                if (!double.IsNaN(cellValue))
                {
                    newMinValue = System.Math.Min(newMinValue, cellValue);
                    newMaxValue = System.Math.Max(newMaxValue, cellValue);
                }
            }

            return (newMinValue, newMaxValue);
        }

        private void DetermineDisplayFormats()
        {
            // Each PID is cast to IPowerCalPid. A null PID, or a PID of another type, yields a
            // null format.
            DisplayFormat = GetDisplayFormat(_histogramData.Pid as DataAcquisition.Common.Interfaces.IPowerCalPid);
            XAxisDisplayFormat = GetDisplayFormat(_histogramData.XAxis.Pid as DataAcquisition.Common.Interfaces.IPowerCalPid);
            YAxisDisplayFormat = GetDisplayFormat(_histogramData.YAxis.Pid as DataAcquisition.Common.Interfaces.IPowerCalPid);
        }

        private string GetDisplayFormat(DataAcquisition.Common.Interfaces.IPowerCalPid pPid)
        {
            if (pPid == null || _unitConversions == null)
            {
                return null;
            }

            string sFormat = "{0:F2}";
            if (!string.IsNullOrWhiteSpace(pPid.Unit))
            {
                // The unit format is cut after its first closing brace, so "{0:F1} rpm" becomes
                // "{0:F1}" and only the numeric part remains. A format with no brace reverts to
                // "{0:F2}".
                sFormat = _unitConversions.FromUnit(pPid.Unit).StringFormat;
                int iBracket = sFormat.IndexOf('}');
                if (iBracket > -1)
                {
                    sFormat = sFormat.Substring(0, iBracket + 1);
                }
                else
                {
                    sFormat = "{0:F2}";
                }
            }

            return sFormat;
        }

        /// <summary>
        /// This will clear out the memory for calualated data and reset the data table to
        /// its default state.
        /// </summary>
        private void ResetCalculatedDataTable()
        {
            // Off the dispatcher thread the reset is queued with BeginInvoke and the call returns
            // at once. The table may therefore still hold old rows until the dispatcher runs the
            // reset.
            if (Thread.CurrentThread != UpdateDispatcher.Thread)
            {
                UpdateDispatcher.BeginInvoke((Action)ResetCalculatedDataTable);
                return;
            }

            _calculatedHistographDataTable.Clear();
            _calculatedHistographDataTable.Columns.Clear();

            for (int i = 0; i < _histogramData.XAxis.Count; i++)
            {
                // Columns are named "0", "1" and so on by X index and are typed double, so each
                // bound cell holds either a double or DBNull.
                _calculatedHistographDataTable.Columns.Add(i.ToString(), typeof(double));
            }

            for (int j = 0; j < _histogramData.YAxis.Count; j++)
            {
                DataRow row = _calculatedHistographDataTable.NewRow();
                for (int i = 0; i < _histogramData.XAxis.Count; i++)
                {
                    row[i] = DBNull.Value;
                }
                _calculatedHistographDataTable.Rows.Add(row);
            }
        }

        private void AddPidDataEntry(DaqBuffer.Elem entry)
        {
            // Each Z sample is placed by the X and Y samples nearest its timestamp. If either
            // lookup finds nothing, the sample is dropped.
            var xValue = ActiveBuffer?.ClosestEntry(XAxisPid, entry.Timestamp)?.Value;
            var yValue = ActiveBuffer?.ClosestEntry(YAxisPid, entry.Timestamp)?.Value;

            if (xValue != null && yValue != null)
            {
                // The indexer may return null when the values fall outside every range, and such
                // samples are discarded without notice.
                _histogramData[xValue.Value, yValue.Value]?.Add(entry);
            }
        }

        /// <summary>
        /// Builds contiguous ranges from the given upper bounds, starting at zero: 10, 20, 40 gives
        /// ranges 0–10, 10–20 and 20–40. The table is not resized here; the next
        /// UpdateCriticalState call rebuilds it from the new counts.
        /// </summary>
        public void LoadAxisRangeValues(
            IEnumerable<double> pXAxisValues,
            IEnumerable<double> pYAxisValues)
        {
            _histogramData.XAxis.Clear();
            double previousVal = 0;
            foreach (double value in pXAxisValues)
            {
                _histogramData.XAxis.AddRange(new ValueRange(previousVal, value));
                previousVal = value;
            }

            // The Y ranges also start at zero rather than continuing from the last X bound.
            previousVal = 0;
            _histogramData.YAxis.Clear();
            foreach (double value in pYAxisValues)
            {
                _histogramData.YAxis.AddRange(new ValueRange(previousVal, value));
                previousVal = value;
            }
        }

        private void LoadNewPidData()
        {
            // First determine how fresh the timeframe should be.
            var latestXAxisTimestamp = ActiveBuffer?.LatestEntry(XAxisPid)?.Timestamp ?? DateTime.MinValue;
            var latestYAxisTimestamp = ActiveBuffer?.LatestEntry(YAxisPid)?.Timestamp ?? DateTime.MinValue;

            // The earlier of the two latest X/Y timestamps caps the load. For example, with X last
            // at t=5 s and Y at t=3 s, only Z samples up to t=3 s are taken, so each one has X and
            // Y data at least as new as itself.
            DateTime latestTimeFrame
                = latestXAxisTimestamp < latestYAxisTimestamp ? latestXAxisTimestamp : latestYAxisTimestamp;

            // Next get all entries that are:
            // 1.  No older than the last data we have stored
            DateTime firstTimeFrame = LastEntryTime.AddTicks(1);

            // Starting one tick after LastEntryTime keeps the sample processed last time out of
            // this pass, so no Z sample is added twice.
            DaqBuffer.Elem[] pidValues
                // 2. No newer than the most up-to-date non-ZAxis Pid.
                = ActiveBuffer?.GetSortedDataSnapshot(ZAxisPid, firstTimeFrame, latestTimeFrame);

            if (pidValues != null && pidValues.Any())
            {
                foreach (DaqBuffer.Elem entry in pidValues)
                {
                    AddPidDataEntry(entry);
                }
                // LastEntryTime moves to the last snapshot element's timestamp. When there are no
                // new samples, it stays unchanged.
                LastEntryTime = pidValues.Last().Timestamp;
            }
        }

        /// <summary>
        /// Marks the Z samples already placed in the histogram. InnerStartListening rewinds it to
        /// MinValue together with emptying the store, so the whole buffer is processed again.
        /// </summary>
        private DateTime LastEntryTime { get; set; } = DateTime.MinValue;

        private double[,] CalculateTableValues()
        {
            // A null start or end widens the window to the earliest or latest possible time.
            DateTime startTime = StartTime ?? DateTime.MinValue;
            DateTime currentTime = CurrentTime ?? DateTime.MaxValue;
            
            int yCount = _histogramData.YAxis.Count;
            int xCount = _histogramData.XAxis.Count;

            // The array is indexed [row = Y, column = X] to match the table, while
            // GetByCellLocation takes (column, row).
            var returnValue = new double[yCount, xCount];

            for (int iRow = 0; iRow < yCount; ++iRow)
            {
                for (int iCol = 0; iCol < xCount; ++iCol)
                {
                    var ranges
                        = _histogramData.GetByCellLocation(iCol, iRow)
                            .SortedDataSnapshot(startTime, currentTime);

                    double cellValue
                        = _calculation(ranges.Select(v => v.Value));

                    returnValue[iRow, iCol] = cellValue;
                }
            }

            return returnValue;
        }

        private void UpdateDisplayData(
            double[,] newDisplayData,
            double newMin,
            double newMax)
        {
            // A caller off the dispatcher thread is ignored outright rather than marshalled.
            // UpdateData reaches this method through InvokeAsync, so its calls always pass.
            if (Thread.CurrentThread != UpdateDispatcher.Thread)
            {
                return;
            }

            // The loops use the histogram's current axis counts and expect the table to have at
            // least that many rows and columns, as ResetCalculatedDataTable builds it from the
            // same counts.
            for (int iRow = 0; iRow < _histogramData.YAxis.Count; ++iRow)
            {
                DataRow row = _calculatedHistographDataTable.Rows[iRow];

                for (int iCol = 0; iCol < _histogramData.XAxis.Count; ++iCol)
                {
                    double cellValue = newDisplayData[iRow, iCol];
                    if (!double.IsNaN(cellValue))
                    {
                        // NaN cells are written as DBNull so the view shows them empty.
                        row[iCol] = cellValue;
                    }
                    else
                    {
                        row[iCol] = DBNull.Value;
                    }
                }
            }

            // Both setters raise change notifications here, on the dispatcher thread.
            MinValue = newMin;
            MaxValue = newMax;
        }

        private void SetFirstSelectedCell(Index index)
        {
            // Index.Y selects the row and Index.X the column. An empty cell holds DBNull, which
            // the as-cast turns into null.
            FirstSelectedCell = _calculatedHistographDataTable.Rows[index.Y][index.X] as double?;
        }



        #endregion Methods

        #region Threadable Methods


        public void StartListening()
        {
            // Stops first, then rebuilds: recomputes the display formats, empties the histogram
            // store, clears the table and resubscribes.
            UpdateCriticalState(false, true);
        }

        private readonly object _criticalStateLocker = new object();
        private void UpdateCriticalState(bool stopListening, bool startListening, Action stateModifier = null)
        {
            void InnerStopListening()
            {
                // This runs before any state modifier, so the handler is removed from the buffer
                // being replaced rather than from the new one.
                if (ActiveBuffer != null)
                {
                    ActiveBuffer.EntriesCollectionChanged -= ActiveBuffer_EntriesCollectionChanged;
                }

                if (_DaqController != null)
                {
                    _DaqController.PropertyChanged -= DaqController_PropertyChanged;
                }

                // Every UpdateCriticalState call clears the table, including CleanUp and the Reset
                // event path.
                ResetCalculatedDataTable();
            }

            void InnerStartListening()
            {
                DetermineDisplayFormats();
                // The store is emptied and LastEntryTime rewound together, so the following
                // UpdateData reloads every Z sample from the buffer into the fresh store.
                HistogramData.ResetDataStore();
                ResetCalculatedDataTable();
                LastEntryTime = DateTime.MinValue;

                if (ActiveBuffer != null)
                {
                    // UpdateData runs before subscribing. It takes the same lock on this thread,
                    // which C# lock allows because monitors are reentrant. Its Task is not
                    // awaited.
                    UpdateData();
                    ActiveBuffer.EntriesCollectionChanged += ActiveBuffer_EntriesCollectionChanged;

                    // The controller is watched only while a buffer is attached. With no buffer,
                    // controller changes, including a new ActiveBuffer, are not received.
                    if (_DaqController != null)
                    {
                        _DaqController.PropertyChanged += DaqController_PropertyChanged;
                    }
                }
            }

            // The lock serializes state changes with LoadNewPidData in UpdateData, so the store is
            // not loaded while handlers, the buffer or the PIDs are being swapped.
            lock (_criticalStateLocker)
            {
                InnerStopListening();

                if (stateModifier != null)
                {
                    stateModifier();
                }

                // Listening restarts only when startListening is set and stopListening is not. The
                // non-short-circuit & gives the same result here because both operands are plain
                // bools.
                if ((!stopListening) & startListening)
                {
                    InnerStartListening();
                }
            }
        }

        public void CleanUp()
        {
            // Detaches the handlers and clears the table without restarting. The histogram store
            // keeps its data until the next StartListening.
            UpdateCriticalState(true, false);
        }

        #region IDisposable Support

        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    CleanUp();
                }
            }

            // The flag is set on every call, so CleanUp runs at most once, and only on the
            // disposing path.
            _disposed = true;
        }

        #endregion IDisposable Support

        #endregion Threadable Methods

        public override bool Equals(object obj)
        {
            var item = obj as HistogramViewModel;

            return item != null && Equals(item);
        }

        public bool Equals(HistogramViewModel pViewModel)
        {
            // Equality is identity, so two view models over the same PIDs are still unequal.
            return ReferenceEquals(this, pViewModel);
        }

        public override int GetHashCode()
        {
            // Because + binds tighter than ??, a non-null XAxisPid gives the base hash plus the X
            // name hash. Otherwise the sum is null and the result is the first non-null of the Y
            // name, Z name and Name hashes, without the base hash.
            return base.GetHashCode()
                    + XAxisPid?.Name.GetHashCode()
                    ?? YAxisPid?.Name.GetHashCode()
                    ?? ZAxisPid?.Name.GetHashCode()
                    ?? Name?.GetHashCode()
                    ?? 0;
        }

        private readonly TimeSpan DataUpdateInterval = TimeSpan.FromMilliseconds(DataUpdateIntervalInMs);
        private const int DataUpdateIntervalInMs = 50;
        private async Task UpdateData()
        {
            // Defer the calculation / data update if this results in a building freeze - this might
            // lag behind the actual data from the map by a bit, but the GUI will not freeze either.
            try
            {
                // Returns without touching the table while either axis is empty, the table has no
                // rows, no reduction is set, no buffer is attached, or the buffer has no X or Y
                // samples.
                if ((_histogramData.XAxis.Count == 0) 
                    || (_histogramData.YAxis.Count == 0)
                    || (_calculatedHistographDataTable.Rows.Count == 0)
                    || (_calculation == null)
                    || (ActiveBuffer == null)
                    || (ActiveBuffer.EntryCount(XAxisPid) == 0)
                    || (ActiveBuffer.EntryCount(YAxisPid) == 0))
                {
                    return;
                }

                // Load the new values that have just been logged.
                lock (_criticalStateLocker)
                {
                    // Only the incremental load is locked. The cell reduction and the min/max scan
                    // run outside the lock on the calling thread.
                    LoadNewPidData();
                }
                var newDisplayData = CalculateTableValues();

                (double newMin, double newMax) = CalculateMinMax(newDisplayData);

                // The display update is marshalled to the dispatcher and awaited, so the returned
                // Task completes once the table holds the new values.
                await UpdateDispatcher.InvokeAsync(() =>
                {
                    UpdateDisplayData(newDisplayData, newMin, newMax);
                });
            }
            catch (OperationCanceledException)
            {
                // Cancellation still reaches an awaiting caller. Every other exception is
                // discarded, and the table keeps its previous values.
                throw;
            }
            catch (Exception)
            {
            }
        }


        private void HandleCellDataChanged(
            object sender,
            HistogramCellDataChangedEventArgs args)
        {
            // The sender is expected to be the cell's entry list; any other sender leaves the cell
            // unchanged.
            var data = sender as IList<DaqBuffer.Elem>;

            if (data == null)
            {
                return;
            }

            // Comparisons with a null StartTime or CurrentTime are false, so if either bound is
            // null no entry passes and the cell becomes DBNull.
            var filteredData
                = data.Where(t => t.Timestamp >= StartTime
                            && t.Timestamp <= CurrentTime)
                    .Select(v => v.Value);

            // filteredData is lazy: Count() and the reduction each enumerate and filter the list
            // again.
            if (filteredData.Count() > 0 && _calculation != null)
            {
                _calculatedHistographDataTable.Rows[args.RowIndex][args.ColumnIndex]
                    = _calculation(filteredData);
            }
            else
            {
                _calculatedHistographDataTable.Rows[args.RowIndex][args.ColumnIndex]
                        = DBNull.Value;
            }
        }

        #region Event Handlers

        private void DaqController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cursor and window start are offsets from the controller's StartBoundary; adding
            // them gives the absolute CurrentTime and StartTime.
            switch (e.PropertyName)
            {
                case nameof(DaqController.ActiveBuffer):
                    // Going through the setter detaches both this handler and the buffer handler;
                    // they come back only when StartListening is called.
                    ActiveBuffer = _DaqController.ActiveBuffer;
                    break;

                case nameof(DaqController.CursorPosition):
                    CurrentTime = _DaqController.StartBoundary.Add(_DaqController.CursorPosition);
                    break;

                case nameof(DaqController.WindowStart):
                    StartTime = _DaqController.StartBoundary.Add(_DaqController.WindowStart);
                    break;

                default:
                    break;
            }
        }

        private async void ActiveBuffer_EntriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // Only the first added element is examined, so a batch add is judged by
                        // its first entry.
                        var entry = e.NewItems?.OfType<DaqBuffer.Elem>().FirstOrDefault();
                        if (entry != null)
                        {
                            if (entry.Pid == ZAxisPid)
                            {
                                // Refresh the data anytime that the Z-axis gets a new value.
                                var latestXAxisTimestamp = ActiveBuffer.LatestEntry(XAxisPid)?.Timestamp ?? DateTime.MinValue;
                                var latestYAxisTimestamp = ActiveBuffer.LatestEntry(YAxisPid)?.Timestamp ?? DateTime.MinValue;
                                // A Z sample triggers a refresh only once both X and Y already
                                // have samples at or after its timestamp. Otherwise an X or Y
                                // arrival triggers the refresh later.
                                if (entry.Timestamp <= latestXAxisTimestamp && entry.Timestamp <= latestYAxisTimestamp)
                                {
                                    await UpdateData();
                                }
                            }
                            else if (entry.Pid == XAxisPid || entry.Pid == YAxisPid)
                            {
                                // Only update on the X or Y Axis if Z has new data as we will
                                // only create datatelements off of Z and not force reconstruction
                                // of the datatable for data that hasn't been updated.
                                var latestEntry = ActiveBuffer.LatestEntry(ZAxisPid)?.Timestamp ?? DateTime.MaxValue;

                                // An X or Y sample refreshes when an unprocessed Z sample exists
                                // and this entry reaches it. With LastEntryTime at t=2 and Z at
                                // t=4, an X at t=5 refreshes but one at t=3 does not. With no Z
                                // samples, the MaxValue default blocks the refresh.
                                if (LastEntryTime < latestEntry && (latestEntry <= entry.Timestamp))
                                {
                                    await UpdateData();
                                }
                            }
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // A buffer reset detaches the handlers and clears the table without
                    // resubscribing.
                    UpdateCriticalState(false, false);
                    break;

                default:
                    break;
            }
        }

        #endregion Event Handlers
    }
}
