/*
 * Presents one tunable two-dimensional calibration map to a WPF view. It pairs each cell of the
 * tuned map with its fixed reference value and keeps optional row and column normalizers in step
 * for headers, display mode, heat map and command routing. Loading wraps every MapDataValue in a
 * MapValueViewModel stored in a DataTable whose cell changes feed notifications, dirty tracking,
 * min/max and a surface mesh graph. Bulk edits run between SuppressUpdates and Unsuppress, so cell
 * notifications are queued and undo entries are gathered into one transaction. Calibration
 * commands go to the map or to a normalizer according to the element last selected.
 */
using Index = UtilsStd.Index;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Calibrations.CalibrationItems;
using Calibrations.Exceptions;
using Calibrations.Interfaces;
using Microsoft.Toolkit.Mvvm.Input;
using Ixravo.Math;
using static Ixravo.Math.DataSmoothing;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.EventArgs;
using Ixravo.PowerCal.ViewModels.Functions;
using Ixravo.PowerCal.ViewModels.Interfaces;
using PowerCalViewModels.Maps;
using PowerCalViewModels.Replay;
using Ixravo.PowerCal.ViewModels.TuneItemDataModels;
using Ixravo.UI.Utils;
using Ixravo.UI.Utils.Extensions;
using Ixravo.UI.Utils.Interfaces;
using Ixravo.UI.Utils.WpfClipboard;

namespace Ixravo.PowerCal.ViewModels.Maps
{
    public class MapTuneItemViewModel : BaseTuneItemViewModel, INotifyCollectionChanged, IDeselectable, IDisposable
    {
       
        /// <summary>
        /// One undo closure per selected cell, captured by SetStartValuesTransaction and consumed
        /// in the same order by SetEndValuesTransaction; null when no edit transaction is open.
        /// </summary>
        private List<Action> _transactionStartValues;

        public event EventHandler DeselectAllEvent;

        /// <summary>
        /// Non-null only while updates are being queued; being a set, a cell changed several times
        /// in one batch is reported once.
        /// </summary>
        private HashSet<MapValueViewModel> QueuedUpdates;

        public bool IsQueueingUpdates { get { return QueuedUpdates != null; } }

        private bool _IsHeatMapEnabled = true;

        /// <summary>
        /// Open undo transaction; while it is non-null, UpdateUndoManager collects undoable actions
        /// here rather than passing them to the global undo manager.
        /// </summary>
        private CalUndoTransaction _undoTransaction;

        /// <summary>
        /// Chooses whether calibration commands act on the map itself or are forwarded to the X or
        /// Y normalizer's command; set by SetSelectedElement.
        /// </summary>
        private MapElementSelected currentSelectedElement;

        /// <summary>
        /// Builds no table, normalizers or selection, so any member that reads Values or
        /// CurrentSelection needs a subclass to set them up first.
        /// </summary>
        protected MapTuneItemViewModel()
        {
            _undoTransaction = null;
        }

        private FunctionTuneItemViewModelEx _xAxisNormalizer;
        private FunctionTuneItemViewModelEx _yAyisNormalizer;
        private string _XAxisLabel;
        private string _YAxisLabel;
        private double _MinValue;
        private double _MaxValue;
        private SelectionInformation _CurrentSelection;
        private object _OverlayModel;

        public MapTuneItemViewModel(MapData data,
            FunctionTuneItemViewModelEx xNormalizerViewModel,
            FunctionTuneItemViewModelEx yNormalizerViewModel)
            : base(data)
        {
            // Order matters: normalizers must be assigned before Load and WatchNormalizers, and
            // Values must exist before ScanForDifferences computes dirty flags and min/max.
            // Assigning CurrentSelection before SurfaceMeshViewModel exists is tolerated because
            // its setter calls the mesh through a null-conditional.
            _undoTransaction = null;

            this.XAxisNormalizer = xNormalizerViewModel;
            this.YAxisNormalizer = yNormalizerViewModel;
            Load(data);
            WatchNormalizers();
            ScanForDifferences();
            // An empty index list starts the map with no selection, so the setter does not pick a
            // first selected cell.
            this.CurrentSelection = new SelectionInformation(new List<Index>());
            SurfaceMeshViewModel = new SurfaceMeshGraphViewModel(this);
        }

        public MapData Data { get { return base.Data as MapData; } }

        public bool HasFixedCalItemErrors
        {
            get
            {
                // True when there is no fixed map, when its data reports errors, or when either
                // normalizer reports errors; a missing normalizer counts as error-free.
                return Data.FixedItem == null || Data.HasFixedDataErrors || ((XAxisNormalizer?.HasFixedCalItemErrors ?? false) || (YAxisNormalizer?.HasFixedCalItemErrors ?? false));
            }
        }

        public FunctionTuneItemViewModelEx XAxisNormalizer
        {
            get
            {
                return this._xAxisNormalizer;
            }

            // Setters are private: normalizers are fixed at construction, and the event
            // subscriptions made in WatchNormalizers rely on that.
            private set
            {
                _xAxisNormalizer = value;
                NotifyPropertyChanged(nameof(XAxisNormalizer));
            }
        }

        public FunctionTuneItemViewModelEx YAxisNormalizer
        {
            get
            {
                return this._yAyisNormalizer;
            }

            private set
            {
                _yAyisNormalizer = value;
                NotifyPropertyChanged(nameof(YAxisNormalizer));
            }
        }

        public string XAxisLabel
        {
            get
            {
                return this._XAxisLabel;
            }

            set
            {
                if (this._XAxisLabel != value)
                {
                    this._XAxisLabel = value;
                    this.NotifyPropertyChanged(nameof(this.XAxisLabel));
                }
            }
        }

        public string YAxisLabel
        {
            get
            {
                return this._YAxisLabel;
            }

            set
            {
                if (this._YAxisLabel != value)
                {
                    this._YAxisLabel = value;
                    this.NotifyPropertyChanged(nameof(this.YAxisLabel));
                }
            }
        }

        /// <summary>
        /// Both casts assume the tunable and fixed items are Map instances; UpdateFixedCalItem
        /// checks the fixed item's type before accepting it.
        /// </summary>
        private Map TunedMap { get { return (Map)TunableCalItem; } }
        private Map FixedMap { get { return (Map)FixedCalItem; } }

        /// <summary>
        /// Column headers from the tuned map, reversed when the map's quadrant and the column
        /// normalizer's quadrant put the axis in opposite directions. Quadrant &amp; 2 is zero for
        /// quadrants 1 (binary 01) and 4 (binary 100) and non-zero for 2 and 3, so a quadrant 1 map
        /// with a quadrant 1 normalizer shows the headers reversed.
        /// </summary>
        public IEnumerable<Map.NormalizerDisplayValue> TunedXAxisValues
        {
            get
            {
                IEnumerable<Map.NormalizerDisplayValue> columns = TunedMap?.ColumnHeaders;

                // if quadrants 1 or 4
                if ((this.Quadrant & 2) == 0)
                {
                    if (TunedMap?.ColumnNormalizer?.Quadrant == 1)
                    {
                        columns = TunedMap?.ColumnHeaders.Reverse();
                    }
                }
                // if quadrants 2 or 3
                else
                {
                    if (TunedMap?.ColumnNormalizer?.Quadrant == 4)
                    {
                        columns = TunedMap?.ColumnHeaders.Reverse();
                    }
                }

                return columns;
            }
        }

        /// <summary>
        /// Same orientation rule as TunedXAxisValues, with one more case: when the fixed map has no
        /// column normalizer and the map is in quadrant 1, the headers are reversed anyway.
        /// </summary>
        public IEnumerable<Map.NormalizerDisplayValue> FixedXAxisValues
        {
            get
            {
                IEnumerable<Map.NormalizerDisplayValue> columns = FixedMap?.ColumnHeaders;

                // if quadrants 1 or 4
                if ((this.Quadrant & 2) == 0)
                {
                    if (FixedMap?.ColumnNormalizer == null && this.Quadrant==1)
                    {
                        columns = FixedMap?.ColumnHeaders.Reverse();
                    }
                    else
                    {
                        if (FixedMap?.ColumnNormalizer?.Quadrant == 1)
                        {
                            columns = FixedMap?.ColumnHeaders.Reverse();
                        }
                    }
                }
                else
                {
                    if (FixedMap?.ColumnNormalizer?.Quadrant == 4)
                    {
                        columns = FixedMap?.ColumnHeaders.Reverse();
                    }
                }

                return columns;
            }
        }

        /// <summary>
        /// Headers shown above the grid, combining tuned and fixed columns according to the X
        /// normalizer's display mode.
        /// </summary>
        public IEnumerable<Map.NormalizerDisplayValue> XAxisValues => GetHeaders(this.XAxisNormalizer, this.TunedXAxisValues, this.FixedXAxisValues);

        /// <summary>
        /// Row headers are reversed under a different test from the columns: quadrants 1 and 2
        /// reverse when the tuned map has no row normalizer or its normalizer is in quadrant 4;
        /// quadrants 3 and 4 reverse only when the normalizer is in quadrant 1.
        /// </summary>
        public IEnumerable<Map.NormalizerDisplayValue> TunedYAxisValues
        {
            get
            {
                IEnumerable<Map.NormalizerDisplayValue> rows = TunedMap?.RowHeaders;

                // if quadrants 1 or 2
                if ((this.Quadrant) <= 2)
                {
                    if (TunedMap?.RowNormalizer == null || TunedMap?.RowNormalizer.Quadrant == 4)
                    {
                        // Calling rows.Reverse() would fail on a null sequence, which is the
                        // result when there is no tuned map.
                        rows = rows.Reverse();
                    }
                }
                else
                {
                    if (TunedMap?.RowNormalizer?.Quadrant == 1)
                    {
                        rows = rows.Reverse();
                    }
                }

                return rows;
            }
        }

        /// <summary>
        /// Unlike the tuned rows, the fixed rows stay in their stored order in quadrants 1 and 2
        /// when there is no row normalizer; they are reversed only for a quadrant 4 normalizer, or
        /// a quadrant 1 normalizer in quadrants 3 and 4.
        /// </summary>
        public IEnumerable<Map.NormalizerDisplayValue> FixedYAxisValues
        {
            get
            {
                IEnumerable<Map.NormalizerDisplayValue> rows = FixedMap?.RowHeaders;

                // if quadrants 1 or 2
                if ((this.Quadrant) <= 2)
                {
                    if (FixedMap?.RowNormalizer?.Quadrant != null && FixedMap?.RowNormalizer?.Quadrant == 4)
                    {
                        rows = rows.Reverse();
                    }
                }
                else
                {
                    if (FixedMap?.RowNormalizer?.Quadrant == 1)
                    {
                        rows = rows.Reverse();
                    }
                }

                return rows;
            }
        }

        public IEnumerable<Map.NormalizerDisplayValue> YAxisValues => GetHeaders(this.YAxisNormalizer, this.TunedYAxisValues, this.FixedYAxisValues);

        /// <summary>
        /// Editable cells of the X normalizer laid out in the same direction as XAxisValues. ToList
        /// makes a copy, so the in-place Reverse leaves the normalizer's own list untouched. With
        /// no normalizer the result is null, because the null-propagated quadrant test is false and
        /// Reverse is never reached.
        /// </summary>
        public List<ICellValueViewModel> EditableXAxisValues
        {
            get
            {
                var lxList = XAxisNormalizer?.ValueColumnList.ToList();

                // if quadrants 1 or 4
                if ((this.Quadrant & 2) == 0)
                {
                    if (XAxisNormalizer?.TunableCalItem.Quadrant == 1)
                        lxList.Reverse();
                }
                // if quadrants 2 or 3
                else
                {
                    if (XAxisNormalizer?.TunableCalItem.Quadrant == 4)
                        lxList.Reverse();
                }

                return lxList;
            }
        }

        /// <summary>
        /// Row counterpart of EditableXAxisValues, using the row rule: quadrants 1 and 2 reverse
        /// for a quadrant 4 normalizer, quadrants 3 and 4 for a quadrant 1 normalizer.
        /// </summary>
        public List<ICellValueViewModel> EditableYAxisValues
        {
            get
            {
                var lxList = YAxisNormalizer?.ValueColumnList.ToList();

                // if quadrants 1 or 2
                if ((this.Quadrant) <= 2)
                {
                    if (YAxisNormalizer?.TunableCalItem.Quadrant == 4)
                        lxList.Reverse();
                }
                else
                {
                    if(YAxisNormalizer?.TunableCalItem.Quadrant == 1)
                        lxList.Reverse();
                }

                return lxList;
            }
        }

        /// <summary>
        /// Smallest displayed cell value, recalculated by UpdateMinMax whenever values or display
        /// mode change; a change is announced only when the value really moves.
        /// </summary>
        public double MinValue
        {
            get
            {
                return this._MinValue;
            }

            private set
            {
                if (this._MinValue != value)
                {
                    this._MinValue = value;
                    this.NotifyPropertyChanged(nameof(this.MinValue));
                }
            }
        }

        public double MaxValue
        {
            get
            {
                return this._MaxValue;
            }

            private set
            {
                if (this._MaxValue != value)
                {
                    this._MaxValue = value;
                    this.NotifyPropertyChanged(nameof(this.MaxValue));
                }
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Grid of MapValueViewModel cells addressed as Values.Rows[y][x]: the row index is Y and
        /// the column index is X, matching Index.Y and Index.X.
        /// </summary>
        public DataTable Values { get; set; }

        public TuneItemMetaData TuneValueMetadata
        {
            get
            {
                return this.Data.TuneValueMetadata;
            }
        }

        public TuneItemMetaData FixedValueMetadata
        {
            get
            {
                return this.Data.FixedValueMetadata;
            }
        }

        /// <summary>
        /// Setting a selection with exactly one index makes that cell the first selected cell and
        /// raises the selected-value event. The setter then tells the surface mesh and asks every
        /// calibration command to re-query CanExecute, since most of them depend on the selection.
        /// </summary>
        public SelectionInformation CurrentSelection
        {
            get
            {
                return _CurrentSelection;
            }
            set
            {
                this._CurrentSelection = value;
                // Count() walks the selection's index sequence, and ToList()[0] walks it again to
                // take the single entry.
                if (_CurrentSelection.SelectedIndexes.Count() == 1)
                    SetFirstSelectedCell(_CurrentSelection.SelectedIndexes.ToList()[0]);
                NotifyPropertyChanged(nameof(CurrentSelection));
                SurfaceMeshViewModel?.OnSelectionInformationChanged(this, this._CurrentSelection);
                CalibrationCommands.RaiseAllCanExecuteChangedEvents();
            }
        }

        /// <summary>
        /// Quadrant of the tuned map, read on every use. The header and editable-axis getters
        /// depend on it to decide whether to reverse their sequences.
        /// </summary>
        public int Quadrant
        {
            get
            {
                return ((Map)this.TunableCalItem).Quadrant;
            }
        }

        public object OverlayModel
        {
            get
            {
                return _OverlayModel;
            }
            set
            {
                _OverlayModel = value;
                NotifyPropertyChanged("OverlayModel");
            }
        }

        /// <summary>
        /// Turning the heat map on or off here also sets the same flag on both normalizers, so the
        /// axes shade together with the grid.
        /// </summary>
        public override bool IsHeatMapEnabled
        {
            get
            {
                return _IsHeatMapEnabled;
            }
            set
            {
                if (_IsHeatMapEnabled != value)
                {
                    _IsHeatMapEnabled = value;
                    if (XAxisNormalizer != null)
                        XAxisNormalizer.IsHeatMapEnabled = IsHeatMapEnabled;
                    if (YAxisNormalizer != null)
                        YAxisNormalizer.IsHeatMapEnabled = IsHeatMapEnabled;
                    NotifyPropertyChanged(nameof(IsHeatMapEnabled));
                }
            }
        }

        private SurfaceMeshGraphViewModel _SurfaceMeshViewModel;
        public SurfaceMeshGraphViewModel SurfaceMeshViewModel
        {
            get
            {
                return _SurfaceMeshViewModel;
            }
            set
            {
                _SurfaceMeshViewModel = value;
                NotifyPropertyChanged(nameof(SurfaceMeshViewModel));
            }
        }

        /// <summary>
        /// Reads Application.Current.MainWindow on each access, so it needs a running WPF
        /// application with a main window.
        /// </summary>
        public object MainWindowDataContext
        {
            get
            {
                var MainWindowContext = Application.Current.MainWindow.DataContext;
                if (MainWindowContext != null)
                {
                    return MainWindowContext;
                }
                return null;
            }
        }

        /// <summary>
        /// Units are shown when the item has no units or when the current unit abbreviation is
        /// shorter than 18 characters.
        /// </summary>
        public bool DisplayZAxisUnits
        {
            get
            {
                return
                    this.TunableCalItem.Units == null ||
                    (this.TunableCalItem.Units.CurrentUnit.UnitAbbreviation.Length < 18);
            }
        }

        /// <summary>
        /// Name of the first PID linked to the Y normalizer, in parentheses, e.g. "(Engine Speed)";
        /// empty when no normalizer or no linked PIDs.
        /// </summary>
        public string RowLinkedPidLabel
        {
            get
            {
                if (YAxisNormalizer?.TunableCalItem.LinkedPids.Count > 0)
                {
                    return $"({YAxisNormalizer.TunableCalItem.LinkedPids.First().Name})";
                }

                return string.Empty;
            }
        }

        public string ColumnLinkedPidLabel
        {
            get
            {
                if (XAxisNormalizer?.TunableCalItem.LinkedPids.Count > 0)
                {
                    return $"({XAxisNormalizer.TunableCalItem.LinkedPids.First().Name})";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Lazily yields one header per position, mapped through the normalizer's display mode.
        /// When the tuned headers are empty, contain a NaN, or there is no normalizer, the tuned
        /// headers pass through unchanged. Diff yields tuned minus fixed (1200 and 1000 give 200),
        /// PercentageChanged yields (1200 - 1000) / 1000 * 100 = 20, Fixed yields the fixed value,
        /// and anything else yields the tuned value.
        /// </summary>
        private IEnumerable<Map.NormalizerDisplayValue> GetHeaders(FunctionTuneItemViewModelEx normalizer, IEnumerable<Map.NormalizerDisplayValue> tunedValues, IEnumerable<Map.NormalizerDisplayValue> fixedValues)
        {
            if ((!tunedValues.Any() || tunedValues.Any(x => double.IsNaN(x.Value))) || normalizer == null)
            {
                foreach (var v in tunedValues)
                {
                    yield return v;
                }

                yield break;
            }

            Func<double?, double?, double> math;
            var displayMode = normalizer.CurrentDisplayMode;
            switch (displayMode)
            {
                case CalibrationDisplayMode.Diff:
                    math = (tune, fix) => fix is not null && tune is not null ? tune.Value - fix.Value : double.NaN;
                    break;
                case CalibrationDisplayMode.Fixed:
                    math = (tune, fix) => fix ?? double.NaN;
                    break;
                case CalibrationDisplayMode.PercentageChanged:
                    // A fixed value of zero gives 0 rather than an infinite percentage; a missing
                    // tuned or fixed value gives NaN.
                    math = (tune, fix) => fix is not null && tune is not null ? fix.Value == 0 ? 0d : ((tune.Value - fix.Value) / fix.Value) * 100 : double.NaN;
                    break;
                default:
                    math = (tune, fix) => tune ?? double.NaN;
                    break;
            }

            // Each header is formatted with the normalizer's value column display format, or with
            // default formatting when none is set.
            var format = ((ICalibrationItem)normalizer.TunableCalItem.ValueColumn).DisplayFormat ?? "";

            using var tune = tunedValues?.GetEnumerator();
            using var fix = fixedValues?.GetEnumerator();
            if (tune is not null || fix is not null)
            {
                // The non-short-circuit | advances both enumerators on every step, so the two
                // sequences stay aligned and the loop runs as long as either one still has items.
                bool go = (tune?.MoveNext() ?? false) | (fix?.MoveNext() ?? false);
                while (go)
                {
                    double modifiedValue = math(tune?.Current.Value, fix?.Current.Value);
                    yield return new Map.NormalizerDisplayValue(modifiedValue, modifiedValue.ToString(format));
                    go = (tune?.MoveNext() ?? false) | (fix?.MoveNext() ?? false);
                }
            }
        }

        /// <summary>
        /// Looks up the selected cell in the grid (row Y, column X) and raises the change event
        /// with the old and new first selected cells, so listeners can move their highlight.
        /// </summary>
        private void SetFirstSelectedCell(Index index)
        {
            TuneItemValueViewModel oldValue = this.FirstSelectedCell;

            FirstSelectedCell = Values.Rows[index.Y][index.X] as MapValueViewModel;

            FireSelectedTuneValueChanged(oldValue, FirstSelectedCell);
        }

        /// <summary>
        /// Pushes the new display mode into every cell and both normalizers, then recalculates
        /// min/max for the new display values.
        /// </summary>
        protected override void SetDataDisplay(CalibrationDisplayMode displayMode)
        {
            foreach (DataRow r in Values.Rows)
            {
                foreach (MapValueViewModel v in r.ItemArray.Cast<MapValueViewModel>())
                {
                    v.DisplayMode = displayMode;
                }
            }

            if (XAxisNormalizer != null)
            {
                // The handler is detached while the normalizer's mode is set, because
                // HandleNormalizerPropertyChanged would otherwise copy the mode back onto this map
                // and set up a loop of mode changes.
                XAxisNormalizer.PropertyChanged -= HandleNormalizerPropertyChanged;
                XAxisNormalizer.CurrentDisplayMode = displayMode;
                XAxisNormalizer.PropertyChanged += HandleNormalizerPropertyChanged;
            }
            
            if (YAxisNormalizer != null)
            {
                YAxisNormalizer.PropertyChanged -= HandleNormalizerPropertyChanged;
                YAxisNormalizer.CurrentDisplayMode = displayMode;
                YAxisNormalizer.PropertyChanged += HandleNormalizerPropertyChanged;
            }

            this.UpdateMinMax();
        }

        /// <summary>
        /// Adds the map-only commands (blend, smoothing, copy and every paste variant) on top of
        /// the base commands; the base setup comes first.
        /// </summary>
        protected override void SetUpTuningCommands()
        {
            base.SetUpTuningCommands();
            SetUpBlendCommand();
            SetUpSmoothingCommand();
            SetupCopyCommand();
            SetupPasteCommand();
            SetupPasteAndAddCommand();
            SetupPasteAndSubtractCommand();
            SetupPasteAndOffsetPctCommand();
            SetupPasteAndOffset50PctCommand();
            SetupPasteAndMultiplyCommand();
            SetupPasteMultiply10PctCommand();
            SetupPasteMultiply50PctCommand();
            SetupPasteMultiplyCustomPctCommand();
            SetupCopyInvertedCommand();
            SetupPasteInvertedCommand();
        }

        /// <summary>
        /// ToggleHeatMap is called only when the requested state differs, so a repeated call leaves
        /// the state as it is.
        /// </summary>
        public void EnableHeatMap(bool enable)
        {
            if (enable != IsHeatMapEnabled)
                ToggleHeatMap();
        }

        /// <summary>
        /// Adds amt to every selected cell through the CurrentValue setter. Wrapping the loop in
        /// SuppressUpdates and Unsuppress sends one batched change notification once all cells are
        /// updated.
        /// </summary>
        public void TranslateSelected(double amt)
        {
            SuppressUpdates();

            foreach (var index in CurrentSelection.SelectedIndexes)
            {
                ((MapValueViewModel)Values.Rows[((Index)index).Y][((Index)index).X]).CurrentValue += amt;
            }

            Unsuppress();
        }
        
        /// <summary>
        /// Copies the one rectangular selection into an array indexed [column, row] relative to the
        /// top-left anchor, taking values from the requested display mode, and puts it on the
        /// clipboard as map data. With more than one selected region the callback is awaited and
        /// nothing is copied.
        /// </summary>
        public async Task Copy(Func<Task> multipleSelectionCopyErrorCallback, CalibrationDisplayMode displayMode)
        {
            if (CurrentSelection.HasMultipleSelections)
            {
                await multipleSelectionCopyErrorCallback();
                return;
            }
            double[,] values = new double[CurrentSelection.SelectionXLength, CurrentSelection.SelectionYLength];
            for (int y = 0; y < CurrentSelection.SelectionYLength; y++)
            {
                for (int x = 0; x < CurrentSelection.SelectionXLength; x++)
                {
                    // A display mode not listed below leaves the cell at 0 in the copied array.
                    switch (displayMode)
                    {
                        case CalibrationDisplayMode.Tune:
                            values[x, y] = ((MapValueViewModel)Values.Rows[CurrentSelection.TopLeftAnchor.Y + y][CurrentSelection.TopLeftAnchor.X + x]).CurrentValue;
                            break;
                        case CalibrationDisplayMode.Fixed:
                            values[x, y] = ((MapValueViewModel)Values.Rows[CurrentSelection.TopLeftAnchor.Y + y][CurrentSelection.TopLeftAnchor.X + x]).FixedValue;
                            break;
                        case CalibrationDisplayMode.Diff:
                            values[x, y] = ((MapValueViewModel)Values.Rows[CurrentSelection.TopLeftAnchor.Y + y][CurrentSelection.TopLeftAnchor.X + x]).CurrentValue - ((MapValueViewModel)Values.Rows[CurrentSelection.TopLeftAnchor.Y + y][CurrentSelection.TopLeftAnchor.X + x]).FixedValue;
                            break;
                        case CalibrationDisplayMode.PercentageChanged:
                            values[x, y] = ((MapValueViewModel)Values.Rows[CurrentSelection.TopLeftAnchor.Y + y][CurrentSelection.TopLeftAnchor.X + x]).PercentageChangedValue;
                            break;
                    }
                }
            }

            ClipboardHelper.SetParameterData(new ParameterClipboardData(TunableCalItem, FixedCalItem, values, CopiedValueType.Map));
        }

        /// <summary>
        /// Same as Copy, but stores the selection's rows bottom to top. For a three-row selection,
        /// grid row offset 2 goes to clipboard row 0, offset 1 to row 1 and offset 0 to row 2;
        /// columns keep their order.
        /// </summary>
        public async Task CopyInverted(Func<Task> multipleSelectionCopyErrorCallback, CalibrationDisplayMode displayMode)
        {
            if (CurrentSelection.HasMultipleSelections)
            {
                await multipleSelectionCopyErrorCallback();
                return;
            }
            double[,] values = new double[CurrentSelection.SelectionXLength, CurrentSelection.SelectionYLength];
            // Use tmp to convert inverted location into normal index
            int tmp = 0;
            for (int y = CurrentSelection.SelectionYLength - 1; y >= 0; y--)
            {
                for (int x = 0; x < CurrentSelection.SelectionXLength; x++)
                {
                    switch (displayMode)
                    {
                        case CalibrationDisplayMode.Tune:
                            values[x, tmp] = ((MapValueViewModel)Values.Rows[CurrentSelection.TopLeftAnchor.Y + y][CurrentSelection.TopLeftAnchor.X + x]).CurrentValue;
                            break;
                        case CalibrationDisplayMode.Fixed:
                            values[x, tmp] = ((MapValueViewModel)Values.Rows[CurrentSelection.TopLeftAnchor.Y + y][CurrentSelection.TopLeftAnchor.X + x]).FixedValue;
                            break;
                        case CalibrationDisplayMode.Diff:
                            values[x, tmp] = ((MapValueViewModel)Values.Rows[CurrentSelection.TopLeftAnchor.Y + y][CurrentSelection.TopLeftAnchor.X + x]).CurrentValue - ((MapValueViewModel)Values.Rows[CurrentSelection.TopLeftAnchor.Y + y][CurrentSelection.TopLeftAnchor.X + x]).FixedValue;
                            break;
                        case CalibrationDisplayMode.PercentageChanged:
                            values[x, tmp] = ((MapValueViewModel)Values.Rows[CurrentSelection.TopLeftAnchor.Y + y][CurrentSelection.TopLeftAnchor.X + x]).PercentageChangedValue;
                            break;
                    }
                }
                tmp++;
            }

            ClipboardHelper.SetParameterData(new ParameterClipboardData(TunableCalItem, FixedCalItem, values, CopiedValueType.Map));
        }

        /// <summary>
        /// One clipboard value is written to every selected cell. A block is pasted from the anchor
        /// when one cell is selected, when its size equals the selection, or when the user confirms
        /// a size-mismatch warning. Several selected regions bring up the invalid-region error
        /// rather than a paste.
        /// </summary>
        public override async Task Paste()
        {
            ParameterClipboardData clipboardData = ClipboardHelper.GetParameterData();

            if (clipboardData.IsSingleValue)
            {
                PasteRepeatedValue(clipboardData.Values[0, 0]);
            }
            else if (!CurrentSelection.HasMultipleSelections)
            {
                if (CurrentSelection.IsSingleCellSelected || ((clipboardData.YAxisLength == CurrentSelection.SelectionYLength) && (clipboardData.XAxisLength == CurrentSelection.SelectionXLength)) || await SelectionSizeMismatchWarningHandler())
                {
                    PasteSelection(clipboardData);
                }
            }
            else
            {
                await InvalidPasteSelectionRegionErrorHandler();
            }
        }

        /// <summary>
        /// Same decision flow as Paste, but a block is written with its rows flipped by
        /// PasteSelectionInverted.
        /// </summary>
        public async Task PasteInverted()
        {
            ParameterClipboardData clipboardData = ClipboardHelper.GetParameterData();

            if (clipboardData.IsSingleValue)
            {
                PasteRepeatedValue(clipboardData.Values[0, 0]);
            }
            else if (!CurrentSelection.HasMultipleSelections)
            {
                if (CurrentSelection.IsSingleCellSelected || ((clipboardData.YAxisLength == CurrentSelection.SelectionYLength) && (clipboardData.XAxisLength == CurrentSelection.SelectionXLength)) || await SelectionSizeMismatchWarningHandler())
                {
                    PasteSelectionInverted(clipboardData);
                }
            }
            else
            {
                await InvalidPasteSelectionRegionErrorHandler();
            }
        }

        /// <summary>
        /// Combines each target's current value with the clipboard value through modifier, e.g. an
        /// add modifier turns 10 plus clipboard 2 into 12. A single NaN clipboard value does
        /// nothing. Block pastes skip NaN entries and cells beyond the grid, and an empty selection
        /// shows the invalid-region error.
        /// </summary>
        public override async Task PasteWithModifier(Func<double, double, double> modifier)
        {
            ParameterClipboardData clipboardData = ClipboardHelper.GetParameterData();

            if (clipboardData.IsSingleValue)
            {
                if (double.IsNaN(clipboardData.Values[0, 0]))
                {
                    return;
                }

                SuppressUpdates();

                foreach (var index in CurrentSelection.SelectedIndexes)
                {
                    MapValueViewModel value = (MapValueViewModel)Values.Rows[((Index)index).Y][((Index)index).X];
                    var newValue = modifier(value.CurrentValue, clipboardData.Values[0, 0]);
                    ModifyValue(
                        mapValue: value,
                        pNewValue: newValue);
                }

                Unsuppress();
            }
            else
            {
                if (CurrentSelection.SelectedIndexes.Count() > 0)
                {
                    // && binds tighter than ||, so this reads: single cell selected, or both
                    // dimensions match, or the user confirms the mismatch warning.
                    if (CurrentSelection.IsSingleCellSelected ||
                        (clipboardData.YAxisLength == CurrentSelection.SelectionYLength) &&
                        (clipboardData.XAxisLength == CurrentSelection.SelectionXLength) ||
                        await SelectionSizeMismatchWarningHandler())
                    {
                        SuppressUpdates();

                        for (int y = 0; y < clipboardData.YAxisLength; y++)
                        {
                            for (int x = 0; x < clipboardData.XAxisLength; x++)
                            {
                                if (!double.IsNaN(clipboardData.Values[x, y]) &&
                                    CurrentSelection.TopLeftAnchor.Y + y < Values.Rows.Count &&
                                    CurrentSelection.TopLeftAnchor.X + x < Values.Columns.Count)
                                {
                                    MapValueViewModel value = (MapValueViewModel)Values.Rows[CurrentSelection.TopLeftAnchor.Y + y][CurrentSelection.TopLeftAnchor.X + x];
                                    var newValue = modifier(value.CurrentValue, clipboardData.Values[x, y]);
                                    ModifyValue(
                                        mapValue: value,
                                        pNewValue: newValue);
                                }
                            }
                        }

                        Unsuppress();

                    }
                }
                else
                {
                    await InvalidPasteSelectionRegionErrorHandler();
                }
            }
        }

        /// <summary>
        /// A NaN clipboard value leaves every cell unchanged; otherwise each selected cell is set
        /// through ModifyValue, so each change is recorded for undo.
        /// </summary>
        private void PasteRepeatedValue(double pasteValue)
        {
            if (double.IsNaN(pasteValue))
            {
                return;
            }

            SuppressUpdates();

            foreach (var index in CurrentSelection.SelectedIndexes)
            {
                MapValueViewModel value = (MapValueViewModel)Values.Rows[((Index)index).Y][((Index)index).X];
                ModifyValue(
                    mapValue: value,
                    pNewValue: pasteValue);
            }

            Unsuppress();
        }

        /// <summary>
        /// Sets one cell by row and column outside any batch, so unless a transaction is open its
        /// undo entry and change notification go out at once.
        /// </summary>
        public void UpdateValueAt(int row, int column, double value)
        {
            MapValueViewModel mapValue = (MapValueViewModel)Values.Rows[row][column];
            ModifyValue(
                mapValue: mapValue,
                pNewValue: value);
        }

        /// <summary>
        /// Writes the clipboard block starting at the selection's top-left anchor. Entries that are
        /// NaN or that would fall past the last row or column are skipped, so a large block pasted
        /// near an edge is clipped instead of throwing.
        /// </summary>
        private void PasteSelection(ParameterClipboardData clipboardData)
        {
            SuppressUpdates();

            for (int y = 0; y < clipboardData.YAxisLength; y++)
            {
                for (int x = 0; x < clipboardData.XAxisLength; x++)
                {
                    if (!double.IsNaN(clipboardData.Values[x, y]) &&
                        CurrentSelection.TopLeftAnchor.Y + y < Values.Rows.Count &&
                        CurrentSelection.TopLeftAnchor.X + x < Values.Columns.Count)
                    {
                        MapValueViewModel value = (MapValueViewModel)Values.Rows[CurrentSelection.TopLeftAnchor.Y + y][CurrentSelection.TopLeftAnchor.X + x];
                        ModifyValue(
                            mapValue: value,
                            pNewValue: clipboardData.Values[x, y]);
                    }
                }
            }

            Unsuppress();
        }

        /// <summary>
        /// Reads clipboard rows from last to first while writing grid rows from the anchor
        /// downwards; tmp is the destination row offset, so clipboard row 2 of 3 lands on the
        /// anchor row.
        /// </summary>
        private void PasteSelectionInverted(ParameterClipboardData clipboardData)
        {
            SuppressUpdates();

            // Use tmp for inverted indexing
            int tmp = 0;
            for (int y = clipboardData.YAxisLength - 1; y >= 0; y--)
            {
                for (int x = 0; x < clipboardData.XAxisLength; x++)
                {
                    if (!double.IsNaN(clipboardData.Values[x, y]) &&
                        CurrentSelection.TopLeftAnchor.Y + tmp < Values.Rows.Count &&
                        CurrentSelection.TopLeftAnchor.X + x < Values.Columns.Count)
                    {
                        MapValueViewModel value = (MapValueViewModel)Values.Rows[CurrentSelection.TopLeftAnchor.Y + tmp][CurrentSelection.TopLeftAnchor.X + x];
                        ModifyValue(
                            mapValue: value,
                            pNewValue: clipboardData.Values[x, y]);
                    }
                }

                tmp++;
            }

            Unsuppress();
        }

        /// <summary>
        /// Recalculates the dirty flag (any cell differs from its last saved value) and the
        /// changed-from-fixed flag (any cell modified) over the whole grid, then refreshes min/max.
        /// Every change notification runs this full scan.
        /// </summary>
        public override void ScanForDifferences()
        {
            this.IsDirty = Values.Enumerate<MapValueViewModel>().Any(t => t.IsDirty);
            this.IsChangedFromFixed = Values.Enumerate<MapValueViewModel>().Any(t => t.IsModified);
            this.UpdateMinMax();
        }

        /// <summary>
        /// Marks the current values as saved, so later dirty checks compare against them.
        /// </summary>
        public override void SetSavePoint()
        {
            foreach (var value in Values.Enumerate<MapValueViewModel>())
            {
                value.LastSavedValue = value.CurrentValue;
            }

            this.IsDirty = false;
        }

        /// <summary>
        /// Subscriptions made here last for the map's lifetime and are removed in Dispose; the
        /// display-mode handler is attached separately in Focused.
        /// </summary>
        protected void WatchNormalizers()
        {
            if (XAxisNormalizer != null)
            {
                this.XAxisNormalizer.TuneValueChanged += XAxisNormalizer_TuneValueChanged;
                XAxisNormalizer.SelectedCellChanged += HandleNormilizerSelectedCellChanged;
                XAxisNormalizer.PropertyChanged += Normalizer_FixedItemPropertyChanged;
            }

            if (YAxisNormalizer != null)
            {
                YAxisNormalizer.SelectedCellChanged += HandleNormilizerSelectedCellChanged;
                this.YAxisNormalizer.TuneValueChanged += YAxisNormalizer_TuneValueChanged;
                YAxisNormalizer.PropertyChanged += Normalizer_FixedItemPropertyChanged;
            }
        }

        /// <summary>
        /// Passes on a normalizer's fixed-item error state change, since HasFixedCalItemErrors
        /// includes both normalizers.
        /// </summary>
        private void Normalizer_FixedItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasFixedCalItemErrors")
            {
                this.NotifyPropertyChanged("HasFixedCalItemErrors");
            }
        }

        /// <summary>
        /// Follows normalizer display mode changes only while this map has focus; LostFocus removes
        /// the same handlers, so Focused and LostFocus must be called in pairs to avoid duplicate
        /// subscriptions.
        /// </summary>
        public override void Focused()
        {
            base.Focused();

            if (XAxisNormalizer != null)
            {
                XAxisNormalizer.PropertyChanged += this.HandleNormalizerPropertyChanged;
            }

            if (YAxisNormalizer != null)
            {
                YAxisNormalizer.PropertyChanged += this.HandleNormalizerPropertyChanged;
            }
        }

        public override void LostFocus()
        {
            base.LostFocus();

            if (XAxisNormalizer != null)
            {
                XAxisNormalizer.PropertyChanged -= this.HandleNormalizerPropertyChanged;
            }

            if (YAxisNormalizer != null)
            {
                YAxisNormalizer.PropertyChanged -= this.HandleNormalizerPropertyChanged;
            }
        }

        /// <summary>
        /// A change to a normalizer value moves the map's column breakpoints, so the cached headers
        /// are invalidated before the view is told to read XAxisValues again.
        /// </summary>
        private void XAxisNormalizer_TuneValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ((Map)this.TunableCalItem).InvalidateColumnHeaders();
            this.NotifyPropertyChanged("XAxisValues");
        }

        private void YAxisNormalizer_TuneValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ((Map)this.TunableCalItem).InvalidateRowHeaders();
            this.NotifyPropertyChanged("YAxisValues");
        }

        /// <summary>
        /// Copies axis labels, then builds a DataTable with one MapValueViewModel column per source
        /// column (named "0", "1", ...) and one blank row per source row before filling cells. Each
        /// cell is subscribed to Value_PropertyChanged, and the data object is watched for fixed
        /// item replacement.
        /// </summary>
        protected void Load(MapData data)
        {
            this.XAxisLabel = data.TuneItem.ColumnLabel;
            this.YAxisLabel = data.TuneItem.RowLabel;

            this.Values = new DataTable();

            for (int i = 0; i < data.Values.Columns.Count; i++)
            {
                this.Values.Columns.Add(i.ToString(), typeof(MapValueViewModel));
            }

            for (int i = 0; i < data.Values.Rows.Count; i++)
            {
                this.Values.Rows.Add(this.Values.NewRow());
            }

            for (int row = 0; row < data.Values.Rows.Count; row++)
            {
                for (int column = 0; column < data.Values.Rows[row].ItemArray.Length; column++)
                {
                    MapValueViewModel value = new MapValueViewModel((MapDataValue)data.Values.Rows[row][column]);

                    value.PropertyChanged += this.Value_PropertyChanged;
                    Values.Rows[row][column] = value;
                }
            }

            Data.PropertyChanged += MapDataFixedItemChanged;
        }

        /// <summary>
        /// Reacts when the data's fixed item is replaced: a null item drops the fixed data and
        /// returns to Tune mode; an item that UpdateFixedCalItem rejects also returns to Tune mode
        /// and the error is rethrown to whoever raised the property change.
        /// </summary>
        private void MapDataFixedItemChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FixedItem")
            {
                if (Data.FixedItem == null)
                {
                    this.InvalidateFixedCalItem();
                    this.CurrentDisplayMode = CalibrationDisplayMode.Tune;
                }
                else if (!this.UpdateFixedCalItem(Data.FixedItem, out CalibrationItemException error))
                    {
                        this.CurrentDisplayMode = CalibrationDisplayMode.Tune;
                        throw error;
                    }
            }
        }

        /// <summary>
        /// Records the edit as a replayable set-value action on the current selection, then applies
        /// it to this map.
        /// </summary>
        public void SelectedCellsEdited(double value)
        {
            ReplayableAction action = new ReplayableArithmeticAction(ArithmeticActions.SetValue, value, this, this.CurrentSelection);
            ActionReplayService.Push(action);
            action.ApplyTo(this);
        }

        /// <summary>
        /// Accepts a new fixed item only when it is a non-null Map of the same type with the same
        /// row and column counts. Any failure leaves a CalibrationItemException in error naming the
        /// tuned item and calls InvalidateFixedCalItem, so the view falls back to tune data only.
        /// </summary>
        public override bool UpdateFixedCalItem(ICalibrationItem pNewFixedCalItem, out CalibrationItemException error)
        {
            error = null;
            string msg = string.Empty;

            // confirm new item is valid
            bool isValid = false;

            if (pNewFixedCalItem != null)
            {
                if (pNewFixedCalItem.GetType() == this.TunableCalItem.GetType())
                {
                    Map oTunable = (Map)this.TunableCalItem;
                    Map oFixed = (Map)pNewFixedCalItem;

                    if (oTunable.RowCount == oFixed.RowCount && oTunable.ColumnCount == oFixed.ColumnCount)
                    {
                        try
                        {
                            // The data's change handler is detached while the fixed data is
                            // replaced, because MapDataFixedItemChanged would otherwise call back
                            // into this method.
                            if (Data.FixedItem != pNewFixedCalItem)
                            {
                                Data.PropertyChanged -= MapDataFixedItemChanged;
                                Data.UpdateMapFixedData(oFixed);
                                Data.PropertyChanged += MapDataFixedItemChanged;
                            }

                            NotifyPropertyChanged("HasFixedCalItemErrors");
                            this.UpdateMinMax();
                            isValid = true;
                        }
                        catch (IndexOutOfRangeException)
                        {
                            msg = "Fixed Map does not have the same number of rows or columns as the Tune Map.";
                        }
                        catch (Exception)
                        {
                            msg = "There was an error loading the values for the fixed Map.";
                        }
                    }
                    else
                    {
                        msg = "Fixed Map does not have the same number of rows or columns as the Tune Map.";
                    }
                }
                else
                {
                    msg = "Fixed calibration item is not a Map.";
                }
            }
            else
            {
                msg = "Fixed Map is missing";
            }

            if (!isValid && !string.IsNullOrEmpty(msg))
            {
                error = new CalibrationItemException(((ISearchableCalItem)this.TunableCalItem).Name, CalibrationItemException.ErrorType.InvalidText);
                error.AddInternalMessage(msg);
            }

            // if there are no fixed conditions to plot, show the tune data only
            if (!isValid)
            {
                this.InvalidateFixedCalItem();
            }

            return isValid;
        }

        /// <summary>
        /// Clears the fixed data inside a suppress/unsuppress pair, so the resulting cell changes
        /// are sent as one batch. The data handler is detached again to avoid re-entering
        /// MapDataFixedItemChanged.
        /// </summary>
        protected override void InvalidateFixedCalItem()
        {
            SuppressUpdates();

            if (Data.FixedItem != null)
            {
                Data.PropertyChanged -= MapDataFixedItemChanged;
                Data.InvalidateFixedData();
                Data.PropertyChanged += MapDataFixedItemChanged;
            }

            NotifyPropertyChanged("HasFixedCalItemErrors");

            Unsuppress();
        }

        /// <summary>
        /// Lists, row by row, every cell whose tuned value lies outside the metadata minimum and
        /// maximum; Index is built as (column, row). A NaN value fails both comparisons and is
        /// never listed.
        /// </summary>
        public List<Index> GetOutOfRangeValues()
        {
            List<Index> indexes = new List<Index>();
            for (int y = 0; y < Values.Rows.Count; y++)
            {
                // start of row
                for (int x = 0; x < Values.Rows[y].ItemArray.Length; x++)
                {
                    MapValueViewModel value = (MapValueViewModel)Values.Rows[y][x];

                    if (this.TuneValueMetadata.MinimumValue > value.CurrentValue || value.CurrentValue > this.TuneValueMetadata.MaximumValue)
                    {
                        indexes.Add(new Index(x, y));
                    }
                }

                // end of row
            }
            return indexes;
        }

        /// <summary>
        /// Scans display values for the current mode. NaN fails both comparisons and is skipped;
        /// for an empty grid MinValue becomes double.MaxValue and MaxValue becomes double.MinValue.
        /// </summary>
        private void UpdateMinMax()
        {
            double lowestValue = double.MaxValue;
            double highestValue = double.MinValue;

            foreach (double value in Values.Enumerate<MapValueViewModel>().Select(t => t.GetDisplayValue(this.CurrentDisplayMode)))
            {
                if (value < lowestValue)
                    lowestValue = value;
                if (value > highestValue)
                    highestValue = value;
            }

            if (this.MinValue != lowestValue)
                this.MinValue = lowestValue;
            if (this.MaxValue != highestValue)
                this.MaxValue = highestValue;
        }

        /// <summary>
        /// Copies a normalizer's display mode onto the map when the user changes it on an axis;
        /// sender must be a BaseTuneItemViewModel, or the cast yields null.
        /// </summary>
        private void HandleNormalizerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            BaseTuneItemViewModel sourceViewModel = sender as BaseTuneItemViewModel;

            if (e.PropertyName.Equals("CurrentDisplayMode"))
            {
                this.CurrentDisplayMode = sourceViewModel.CurrentDisplayMode;
            }
        }

        /// <summary>
        /// Forwards a normalizer's selected-cell change: the old/new pair when both are present, or
        /// else the single cell value.
        /// </summary>
        private void HandleNormilizerSelectedCellChanged(object sender, NotifySelectedTuneItemCellChangeEventArgs e)
        {
            if (e.OldValue != null && e.NewValue != null)
            {
                FireSelectedTuneValueChanged(e.OldValue, e.NewValue);
            }
            else if (e.CellValue != null)
            {
                FireSelectedTuneValueChanged(e.CellValue);
            }
        }

        /// <summary>
        /// Only CurrentValue changes count. While queuing they collect in QueuedUpdates for one
        /// notification at Unsuppress; otherwise each change is announced at once. The surface mesh
        /// is updated on every change either way.
        /// </summary>
        private void Value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            MapValueViewModel value = sender as MapValueViewModel;

            if (value == null)
            {
                return;
            }

            if (e.PropertyName == "CurrentValue")
            {
                if (IsQueueingUpdates)
                {
                    QueuedUpdates.Add(value);
                }
                else
                {
                    NotifyItemsChanged(new List<MapValueViewModel> { value });
                }

                SurfaceMeshViewModel.OnMeshValueChanged(value);
            }
        }

        /// <summary>
        /// Blends the single selected block between its edges in the given direction. The guard
        /// returns only when both dimensions are below 3, so a 2x5 block passes. The working array
        /// is sized to the whole grid but only the block is filled; DataSmoothing.LinearBlend
        /// rewrites it, and each block cell is written back inside one undo transaction.
        /// </summary>
        public void LinearBlend(BlendDirection pDirection)
        {
            if (CurrentSelection.HasMultipleSelections)
            {
                return;
            }

            // Block can't be smaller than 3 in either direction
            if (CurrentSelection.SelectionXLength < 3 && CurrentSelection.SelectionYLength < 3)
            {
                return;
            }

            int iTop = CurrentSelection.TopLeftAnchor.Y;
            int iBottom = CurrentSelection.TopLeftAnchor.Y + CurrentSelection.SelectionYLength - 1;
            int iLeft = CurrentSelection.TopLeftAnchor.X;
            int iRight = CurrentSelection.TopLeftAnchor.X + CurrentSelection.SelectionXLength - 1;
            double[,] values = new double[Values.Rows.Count, Values.Columns.Count];

            for (int y = iTop; y <= iBottom; y++)
            {
                for (int x = iLeft; x <= iRight; ++x)
                {
                    values[y, x] = ((MapValueViewModel)Values.Rows[y][x]).CurrentValue;
                }
            }

            DataSmoothing.LinearBlend(values, iTop, iBottom, iLeft, iRight, pDirection);
            SuppressUpdates();
            for (int y = iTop; y <= iBottom; ++y)
            {
                for (int x = iLeft; x <= iRight; ++x)
                {
                    MapValueViewModel mapValue = (MapValueViewModel)Values.Rows[y][x];
                    this.AddUndoRedoActions(mapValue, mapValue.CurrentValue, values[y, x]);
                    ModifyValue(
                        mapValue: mapValue,
                        pNewValue: values[y, x]);
                }
            }
            Unsuppress();
        }

        /// <summary>
        /// Same guards as LinearBlend, but the whole grid is copied into the working array, so
        /// AverageSmooth receives every cell value along with the block bounds and strength; only
        /// cells inside the block are written back.
        /// </summary>
        public void Smooth(int piSmoothStrength)
        {
            if (CurrentSelection.HasMultipleSelections)
            {
                return;
            }

            // Block can't be smaller than 3 in either direction
            if (CurrentSelection.SelectionXLength < 3 && CurrentSelection.SelectionYLength < 3)
            {
                return;
            }

            int iTop = CurrentSelection.TopLeftAnchor.Y;
            int iBottom = CurrentSelection.TopLeftAnchor.Y + CurrentSelection.SelectionYLength - 1;
            int iLeft = CurrentSelection.TopLeftAnchor.X;
            int iRight = CurrentSelection.TopLeftAnchor.X + CurrentSelection.SelectionXLength - 1;
            double[,] values = new double[Values.Rows.Count, Values.Columns.Count];

            for (int y = 0; y < values.GetLength(0); y++)
            {
                for (int x = 0; x < values.GetLength(1); x++)
                {
                    values[y, x] = ((MapValueViewModel)Values.Rows[y][x]).CurrentValue;
                }
            }

            DataSmoothing.AverageSmooth(
                values,
                iTop,
                iBottom,
                iLeft,
                iRight,
                piSmoothStrength,
                false);

            SuppressUpdates();
            for (int y = iTop; y <= iBottom; ++y)
            {
                for (int x = iLeft; x <= iRight; ++x)
                {

                    MapValueViewModel mapValue = (MapValueViewModel)Values.Rows[y][x];
                    this.AddUndoRedoActions(mapValue, mapValue.CurrentValue, values[y, x]);
                    ModifyValue(
                        mapValue: mapValue,
                        pNewValue: values[y, x]);
                }
            }
            Unsuppress();
        }

        /// <summary>
        /// Adds the item's major or minor adjust increment to each cell of the selection rectangle
        /// inside one undo transaction.
        /// </summary>
        private void IncrementValues(IncrementType incrementType)
        {
            var value = (incrementType == IncrementType.Major) ? this.TunableCalItem.MajorAdjustIncrement : this.TunableCalItem.MinorAdjustIncrement;
            {
                int iTop = CurrentSelection.TopLeftAnchor.Y;
                int iBottom = CurrentSelection.TopLeftAnchor.Y + CurrentSelection.SelectionYLength - 1;
                int iLeft = CurrentSelection.TopLeftAnchor.X;
                int iRight = CurrentSelection.TopLeftAnchor.X + CurrentSelection.SelectionXLength - 1;

                SuppressUpdates();
                for (int y = iTop; y <= iBottom; ++y)
                {
                    for (int x = iLeft; x <= iRight; ++x)
                    {
                        MapValueViewModel mapValue = (MapValueViewModel)Values.Rows[y][x];
                        this.AddUndoRedoActions(mapValue, mapValue.CurrentValue, mapValue.CurrentValue + value);
                        this.ModifyValue(
                            mapValue: mapValue,
                            pNewValue:mapValue.CurrentValue + value);
                    }
                }
                Unsuppress();
            }
        }

        /// <summary>
        /// Subtracts the item's major or minor adjust increment from each cell of the selection
        /// rectangle inside one undo transaction.
        /// </summary>
        public void DecrementValues(IncrementType incrementType)
        {
            var value = (incrementType == IncrementType.Major) ? this.TunableCalItem.MajorAdjustIncrement : this.TunableCalItem.MinorAdjustIncrement;
            {
                int iTop = CurrentSelection.TopLeftAnchor.Y;
                int iBottom = CurrentSelection.TopLeftAnchor.Y + CurrentSelection.SelectionYLength - 1;
                int iLeft = CurrentSelection.TopLeftAnchor.X;
                int iRight = CurrentSelection.TopLeftAnchor.X + CurrentSelection.SelectionXLength - 1;

                SuppressUpdates();
                for (int y = iTop; y <= iBottom; ++y)
                {
                    for (int x = iLeft; x <= iRight; ++x)
                    {
                        MapValueViewModel mapValue = (MapValueViewModel)Values.Rows[y][x];
                        this.AddUndoRedoActions(mapValue, mapValue.CurrentValue, mapValue.CurrentValue - value);
                        this.ModifyValue(
                            mapValue: mapValue,
                            pNewValue: (double)(mapValue.CurrentValue - value));
                    }
                }
                Unsuppress();
            }
        }

        /// <summary>
        /// GetElement throws for an unknown element and returns null when the chosen normalizer is
        /// missing; in that case the selected element stays unchanged.
        /// </summary>
        public void SetSelectedElement(MapElementSelected element)
        {
            this.GetElement(currentSelectedElement);
            if (GetElement(element) is null)
                return;
            currentSelectedElement = element;
        }

        private BaseTuneItemViewModel GetElement(MapElementSelected element)
        {
            {
                BaseTuneItemViewModel result = null;
                switch (element)
                {
                    case MapElementSelected.Map:
                        result = this;
                        break;
                    case MapElementSelected.XNormalizer:
                        result = this.XAxisNormalizer;
                        break;
                    case MapElementSelected.YNormalizer:
                        result = this.YAxisNormalizer;
                        break;
                    default:
                        throw new NotSupportedException($"The element type {element} is not supported for selection in map");
                }

                return result;
            }
        }

        /// <summary>
        /// Starts queuing cell notifications and opens an undo transaction. Must be paired with
        /// Unsuppress, which closes the transaction before flushing the queue.
        /// </summary>
        public void SuppressUpdates()
        {
            EnableQueuedUpdates(true);
            StartTransaction();
        }

        public void Unsuppress()
        {
            EndTransaction();
            this.EnableQueuedUpdates(false);
        }

        /// <summary>
        /// Only one transaction is open at a time; a second call while one is open adds to the same
        /// transaction.
        /// </summary>
        public void StartTransaction()
        {
            if (_undoTransaction == null)
            {
                _undoTransaction = new CalUndoTransaction();
            }
        }

        /// <summary>
        /// Hands the transaction to the global undo manager, under this map's data, only if it
        /// recorded anything, so a batch with no changes leaves no empty undo step.
        /// </summary>
        public void EndTransaction()
        {
            if (_undoTransaction != null)
            {
                if (_undoTransaction.CanUndo)
                    UndoManager.GlobalUndoManager.AddUndo(Data, _undoTransaction);
                _undoTransaction = null;
            }
        }

        /// <summary>
        /// The arithmetic helpers below share one shape: build a replayable action for the current
        /// selection, push it onto the replay service, then apply it to this map.
        /// </summary>
        private void SetValues(double pValue)
        {
            ReplayableAction action = new ReplayableArithmeticAction(ArithmeticActions.SetValue, pValue, this, this.CurrentSelection);
            ActionReplayService.Push(action);
            action.ApplyTo(this);
        }

        private void AddToValues(double pValue)
        {
            ReplayableAction action = new ReplayableArithmeticAction(ArithmeticActions.Add, pValue, this, this.CurrentSelection);
            ActionReplayService.Push(action);
            action.ApplyTo(this);
        }

        private void SubtractFromValues(double pValue)
        {
            ReplayableAction action = new ReplayableArithmeticAction(ArithmeticActions.Subtract, pValue, this, this.CurrentSelection);
            ActionReplayService.Push(action);
            action.ApplyTo(this);
        }

        private void MultiplyValues(double pValue)
        {
            ReplayableAction action = new ReplayableArithmeticAction(ArithmeticActions.Multiply, pValue, this, this.CurrentSelection);
            ActionReplayService.Push(action);
            action.ApplyTo(this);
        }

        /// <summary>
        /// A zero divisor is ignored before anything is recorded or applied.
        /// </summary>
        private void DivideValues(double pValue)
        {
            if (pValue == 0)
            {
                return;
            }

            ReplayableAction action = new ReplayableArithmeticAction(ArithmeticActions.Divide, pValue, this, this.CurrentSelection);
            ActionReplayService.Push(action);
            action.ApplyTo(this);
        }

        private void AddPercentageToValues(double pValue)
        {
            ReplayableAction action = new ReplayableArithmeticAction(ArithmeticActions.AddPercentage, pValue, this, this.CurrentSelection);
            ActionReplayService.Push(action);
            action.ApplyTo(this);
        }

        private void SubtractPercentageFromValues(double pValue)
        {
            ReplayableAction action = new ReplayableArithmeticAction(ArithmeticActions.SubtractPercentage, pValue, this, this.CurrentSelection);
            ActionReplayService.Push(action);
            action.ApplyTo(this);
        }

        /// <summary>
        /// Resets cells to their fixed values, either over the whole grid (pbAll) or over the
        /// selection rectangle; nothing happens when the fixed data has errors, because FixedValue
        /// would not be usable.
        /// </summary>
        private void RestoreFixedValues(bool pbAll)
        {
            if (HasFixedCalItemErrors)
            {
                return;
            }

            int iTop;
            int iBottom;
            int iLeft;
            int iRight;

            if (pbAll)
            {
                iTop = 0;
                iLeft = 0;
                iBottom = Values.Rows.Count - 1;
                iRight = Values.Columns.Count - 1;
            }
            else
            {
                iTop = CurrentSelection.TopLeftAnchor.Y;
                iBottom = CurrentSelection.TopLeftAnchor.Y + CurrentSelection.SelectionYLength - 1;
                iLeft = CurrentSelection.TopLeftAnchor.X;
                iRight = CurrentSelection.TopLeftAnchor.X + CurrentSelection.SelectionXLength - 1;
            }

            SuppressUpdates();
            for (int y = iTop; y <= iBottom; ++y)
            {
                for (int x = iLeft; x <= iRight; ++x)
                {
                    MapValueViewModel mapValue = (MapValueViewModel)Values.Rows[y][x];
                    this.AddUndoRedoActions(mapValue, mapValue.CurrentValue, mapValue.FixedValue);
                    ((MapValueViewModel)(Values.Rows[y][x])).RestoreToFixedValue(((MapValueViewModel)(Values.Rows[y][x])).FixedValue);
                }
            }
            Unsuppress();
        }

        /// <summary>
        /// Stops at the first cell in the selection rectangle whose tuned value differs from its
        /// fixed value; false when there is no selection.
        /// </summary>
        public bool IsSelectionChangedFromFixed()
        {
            if (CurrentSelection == null)
            {
                return false;
            }

            bool bChanged = false;

            int iTop = CurrentSelection.TopLeftAnchor.Y;
            int iBottom = CurrentSelection.TopLeftAnchor.Y + CurrentSelection.SelectionYLength - 1;
            int iLeft = CurrentSelection.TopLeftAnchor.X;
            int iRight = CurrentSelection.TopLeftAnchor.X + CurrentSelection.SelectionXLength - 1;

            for (int y = iTop; y <= iBottom && !bChanged; ++y)
            {
                for (int x = iLeft; x <= iRight && !bChanged; ++x)
                {
                    bChanged = ((MapValueViewModel)Values.Rows[y][x]).CurrentValue != ((MapValueViewModel)Values.Rows[y][x]).FixedValue;
                }
            }

            return bChanged;
        }

        public override void CleanUp()
        {
            base.CleanUp();
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// On the first dispose call, detaches every handler this class attached to data, cells and
        /// normalizers, clears its own events, and disposes the overlay when it is IDisposable, so
        /// the shared data and normalizers no longer hold this object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    DeselectAllEvent = null;
                    this.CollectionChanged = null;
                    Data.PropertyChanged -= this.MapDataFixedItemChanged;
                    for (int i = 0; i < Values.Rows.Count; i++)
                    {
                        DataRow row = Values.Rows[i];

                        for (int j = 0; j < row.ItemArray.Length; j++)
                        {
                            (row[j] as System.ComponentModel.INotifyPropertyChanged).PropertyChanged -= this.Value_PropertyChanged;
                        }
                    }

                    if (XAxisNormalizer != null)
                    {
                        XAxisNormalizer.PropertyChanged -= HandleNormalizerPropertyChanged;
                        XAxisNormalizer.SelectedCellChanged -= HandleNormilizerSelectedCellChanged;
                        XAxisNormalizer.TuneValueChanged -= XAxisNormalizer_TuneValueChanged;
                        XAxisNormalizer.PropertyChanged -= Normalizer_FixedItemPropertyChanged;
                    }
                    if (YAxisNormalizer != null)
                    {
                        YAxisNormalizer.PropertyChanged -= HandleNormalizerPropertyChanged;
                        YAxisNormalizer.SelectedCellChanged -= HandleNormilizerSelectedCellChanged;
                        YAxisNormalizer.TuneValueChanged -= YAxisNormalizer_TuneValueChanged;
                        YAxisNormalizer.PropertyChanged -= Normalizer_FixedItemPropertyChanged;
                    }
                    (OverlayModel as IDisposable)?.Dispose();
                }
            }
            // Marked disposed even when disposing is false, so later calls skip the managed
            // cleanup.
            disposedValue = true;
            base.Dispose(disposing);
        }
        #endregion
        /// <summary>
        /// Rescans dirty, changed-from-fixed and min/max state before raising CollectionChanged
        /// with the changed cells and then the tune value changed event.
        /// </summary>
        protected void NotifyItemsChanged(IList items)
        {
            this.ScanForDifferences();
            this.CollectionChanged?.Invoke(this, new MapViewModelChangedEventArgs(items));
            this.FireTuneValueChanged(this, new System.ComponentModel.PropertyChangedEventArgs("TunableCalItem"));
        }

        /// <summary>
        /// Data changes are allowed only in Tune mode with exactly one selected region.
        /// </summary>
        private bool CanManipulateData()
        {
            return (CurrentDisplayMode == CalibrationDisplayMode.Tune && (CurrentSelection != null) && !CurrentSelection.HasMultipleSelections);
        }

        /// <summary>
        /// Captures, for every selected cell, a closure that restores its current value, and turns
        /// WatchForChanges off until SetEndValuesTransaction. The selection must not change in
        /// between, because the end call pairs entries by position.
        /// </summary>
        public void SetStartValuesTransaction()
        {
            WatchForChanges = false;
            _transactionStartValues = new List<Action>();
            foreach (Index cell in CurrentSelection.SelectedIndexes)
            {
                double ldOldValue = ((MapValueViewModel)(Values.Rows[cell.Y][cell.X])).CurrentValue;
                Action UndoAction = () =>
                {
                    WatchForChanges = false;
                    ((MapValueViewModel)(Values.Rows[cell.Y][cell.X])).CurrentValue = ldOldValue;
                    WatchForChanges = true;
                };
                _transactionStartValues.Add(UndoAction);
            }
        }

        /// <summary>
        /// Pairs each selected cell's new value (redo) with the undo closure captured at the same
        /// position, sends the whole edit as one undo transaction, and turns WatchForChanges back
        /// on. Without a matching start call it does nothing.
        /// </summary>
        public void SetEndValuesTransaction()
        {
            if (_transactionStartValues == null) return;

            int index = 0;
            CalUndoTransaction undoEdit = new CalUndoTransaction();
            foreach (Index cell in CurrentSelection.SelectedIndexes)
            {
                double ldUpdateValue = ((MapValueViewModel)(Values.Rows[cell.Y][cell.X])).CurrentValue;
                Action redoAction = () =>
                {
                    WatchForChanges = false;
                    ((MapValueViewModel)(Values.Rows[cell.Y][cell.X])).CurrentValue = ldUpdateValue;
                    WatchForChanges = true;
                };
                undoEdit.AddUndo(new CalUndoableAction(redoAction, _transactionStartValues[index++], this.Name));
            }
            _transactionStartValues.Clear();
            _transactionStartValues = null;

            UpdateUndoManager(undoEdit);
            WatchForChanges = true;
        }

        private void SetupPasteInvertedCommand()
        {
            this.CalibrationCommands.PasteInvertedCommand = CreatePastingCommand(async () => await PasteInverted());
        }

        private void SetupCopyInvertedCommand()
        {
            this.CalibrationCommands.CopyInvertedCommand = new AsyncRelayCommand(async _ => await CopyInverted(this.MultipleSelectionCopyErrorCallback, this.CurrentDisplayMode));
        }

        /// <summary>
        /// The smoothing strength arrives as a double from the view and is truncated to an int; the
        /// command is enabled when the map can be edited and the selection spans more than two
        /// cells in either direction.
        /// </summary>
        private void SetUpSmoothingCommand()
        {
            this.CalibrationCommands.SmoothingCommand = new RelayCommand<double>(
                (smoothStrength) =>
                {
                    this.Smooth((int)smoothStrength);
                },
                (smoothStrength) =>
                {
                    return (this.CanManipulateData() && (this.CurrentSelection.SelectionXLength > 2 || this.CurrentSelection.SelectionYLength > 2));
                });
        }

        /// <summary>
        /// The blend direction comes as text and is parsed case-insensitively; unknown text
        /// disables the command and does nothing when executed.
        /// </summary>
        private void SetUpBlendCommand()
        {
            this.CalibrationCommands.LinearBlendCommand = new RelayCommand<string>(
                (blendDirection) =>
                {
                    this.ExecuteCommandAction<string>(
                        (a) =>
                        {

                            if (Enum.TryParse<BlendDirection>(blendDirection, true, out BlendDirection result))
                            {
                                this.LinearBlend(result);
                            }
                        },
                        this.XAxisNormalizer?.CalibrationCommands.LinearBlendCommand,
                        this.YAxisNormalizer?.CalibrationCommands.LinearBlendCommand,
                        blendDirection);
                },
                (blendDirection) =>
                {
                    return this.CanExecuteCommand<string>(
                        (a) =>
                        {
                            return Enum.TryParse<BlendDirection>(blendDirection, true, out BlendDirection result) ? this.CanBlend(result) : false;
                        },
                        this.XAxisNormalizer?.CalibrationCommands.LinearBlendCommand,
                        this.YAxisNormalizer?.CalibrationCommands.LinearBlendCommand,
                        blendDirection);
                });
        }


        /// <summary>
        /// Increment and decrement go through the same routing as the other commands, so they act
        /// on a normalizer when that element is selected.
        /// </summary>
        protected override void SetUpIncrementCommand()
        {
            this.CalibrationCommands.IncrementCommand = new RelayCommand<IncrementType>(
                (a) =>
                {
                    this.ExecuteCommandAction<IncrementType>(
                        (b) =>
                        {
                            this.IncrementValues(a);
                        },
                        this.XAxisNormalizer?.CalibrationCommands.IncrementCommand,
                        this.YAxisNormalizer?.CalibrationCommands.IncrementCommand,
                        a);
                },
                (a) =>
                {
                    return this.CanExecuteCommand<IncrementType>(
                        (b) =>
                        {
                            return this.CanIncrementDecrement();
                        },
                        this.XAxisNormalizer?.CalibrationCommands.IncrementCommand,
                        this.YAxisNormalizer?.CalibrationCommands.IncrementCommand,
                        a);
                });
        }

        protected override void SetUpDecrementCommand()
        {
            this.CalibrationCommands.DecrementCommand = new RelayCommand<IncrementType>(
                (a) =>
                {
                    this.ExecuteCommandAction<IncrementType>(
                        (b) =>
                        {
                            this.DecrementValues(a);
                        },
                        this.XAxisNormalizer?.CalibrationCommands.DecrementCommand,
                        this.YAxisNormalizer?.CalibrationCommands.DecrementCommand,
                        a);
                },
                (a) =>
                {
                    return this.CanExecuteCommand<IncrementType>(
                        (b) =>
                        {
                            return this.CanIncrementDecrement();
                        },
                        this.XAxisNormalizer?.CalibrationCommands.DecrementCommand,
                        this.YAxisNormalizer?.CalibrationCommands.DecrementCommand,
                        a);
                });
        }

        /// <summary>
        /// Unlike CanManipulateData, this allows several selected regions, as long as something is
        /// selected, the map is enabled and Tune mode is shown.
        /// </summary>
        private bool CanIncrementDecrement()
        {
            return this.IsEnabled && (this.CurrentSelection?.SelectedIndexes.Count() > 0) && (this.CurrentDisplayMode == CalibrationDisplayMode.Tune);
        }

        /// <summary>
        /// Horizontal blending needs at least three selected columns and vertical blending at least
        /// three selected rows; other directions are refused.
        /// </summary>
        private bool CanBlend(BlendDirection blendDirection)
        {
            if (!this.CanManipulateData())
            {
                return false;
            }

            switch (blendDirection)
            {
                case BlendDirection.Horizontal:
                    if (this.CurrentSelection?.SelectionXLength > 2)
                    {
                        return true;
                    }
                    break;
                case BlendDirection.Vertical:
                    if (this.CurrentSelection?.SelectionYLength > 2)
                    {
                        return true;
                    }
                    break;
                default:
                    break;
            }

            return false;
        }

        /// <summary>
        /// Set value uses CanManipulateSelection, so zero is a valid value to set, while the add,
        /// subtract, multiply, divide and percentage commands use CanManipulateData, which also
        /// rejects an argument of zero.
        /// </summary>
        protected override void SetupSetValueCommand()
        {
            this.CalibrationCommands.SetValueCommand = new RelayCommand<double>(
                a =>
                {
                    this.ExecuteCommandAction<double>(b => this.SetValues(a),
                         this.XAxisNormalizer?.CalibrationCommands.SetValueCommand,
                         this.YAxisNormalizer?.CalibrationCommands.SetValueCommand,
                         a);
                },
                a =>
                {
                    return this.CanExecuteCommand<double>(b => this.CanManipulateSelection(),
                        this.XAxisNormalizer?.CalibrationCommands.SetValueCommand,
                        this.YAxisNormalizer?.CalibrationCommands.SetValueCommand,
                        a);
                });
        }

        protected override void SetupAddCommand()
        {
            this.CalibrationCommands.AddCommand = new RelayCommand<double>(
                a =>
                {
                    this.ExecuteCommandAction<double>(
                        b => this.AddToValues(a),
                        this.XAxisNormalizer?.CalibrationCommands.AddCommand,
                        this.YAxisNormalizer?.CalibrationCommands.AddCommand,
                        a);
                },
                a =>
                {
                    return this.CanExecuteCommand<double>(b => this.CanManipulateData(b),
                        this.XAxisNormalizer?.CalibrationCommands.AddCommand,
                        this.YAxisNormalizer?.CalibrationCommands.AddCommand,
                        a);
                });
        }

        protected override void SetupSubtractCommand()
        {
            this.CalibrationCommands.SubtractCommand = new RelayCommand<double>(
                a =>
                {
                    this.ExecuteCommandAction<double>(
                        b => this.SubtractFromValues(a), 
                        this.XAxisNormalizer?.CalibrationCommands.SubtractCommand,
                        this.YAxisNormalizer?.CalibrationCommands.SubtractCommand,
                        a);
                },
                a =>
                {
                    return this.CanExecuteCommand<double>(b => this.CanManipulateData(a),
                        this.XAxisNormalizer?.CalibrationCommands.SubtractCommand,
                        this.YAxisNormalizer?.CalibrationCommands.SubtractCommand,
                        a);
                });
        }

        protected override void SetupDivideCommand()
        {
            this.CalibrationCommands.DivideCommand = new RelayCommand<double>(
                a =>
                {
                    this.ExecuteCommandAction<double>(
                        b => this.DivideValues(a),
                        this.XAxisNormalizer?.CalibrationCommands.DivideCommand,
                        this.YAxisNormalizer?.CalibrationCommands.DivideCommand,
                        a);
                },
                a =>
                {
                    return this.CanExecuteCommand<double>(b => this.CanManipulateData(a),
                        this.XAxisNormalizer?.CalibrationCommands.DivideCommand,
                        this.YAxisNormalizer?.CalibrationCommands.DivideCommand,
                        a);
                });
        }

        protected override void SetupMultiplyCommand()
        {
            this.CalibrationCommands.MultiplyCommand = new RelayCommand<double>(
                a =>
                {
                    this.ExecuteCommandAction<double>(
                        b => this.MultiplyValues(a),
                        this.XAxisNormalizer?.CalibrationCommands.MultiplyCommand,
                        this.YAxisNormalizer?.CalibrationCommands.MultiplyCommand,
                        a);
                },
                 a =>
                {
                    return this.CanExecuteCommand<double>(b => this.CanManipulateData(a),
                         this.XAxisNormalizer?.CalibrationCommands.MultiplyCommand,
                         this.YAxisNormalizer?.CalibrationCommands.MultiplyCommand,
                         a);
                });
        }

        protected override void SetupAddPercentageCommand()
        {
            this.CalibrationCommands.AddPercentCommand = new RelayCommand<double>(
                a =>
                {
                    this.ExecuteCommandAction<double>(
                        b => this.AddPercentageToValues(a),
                        this.XAxisNormalizer?.CalibrationCommands.AddPercentCommand,
                        this.YAxisNormalizer?.CalibrationCommands.AddPercentCommand,
                        a);
                },
                 a =>
                {
                    return this.CanExecuteCommand<double>(b => this.CanManipulateData(a),
                         this.XAxisNormalizer?.CalibrationCommands.AddPercentCommand,
                         this.YAxisNormalizer?.CalibrationCommands.AddPercentCommand,
                         a);
                });
        }

        protected override void SetupSubtractPercentageCommand()
        {
            this.CalibrationCommands.SubtractPercentCommand = new RelayCommand<double>(
                a =>
                {
                    this.ExecuteCommandAction<double>(
                        b => this.SubtractPercentageFromValues(a),
                        this.XAxisNormalizer?.CalibrationCommands.SubtractPercentCommand,
                        this.YAxisNormalizer?.CalibrationCommands.SubtractPercentCommand,
                        a);
                },
                 a =>
                {
                    return this.CanExecuteCommand<double>(b => this.CanManipulateData(a),
                         this.XAxisNormalizer?.CalibrationCommands.SubtractPercentCommand,
                         this.YAxisNormalizer?.CalibrationCommands.SubtractPercentCommand,
                         a);
                });
        }


        /// <summary>
        /// Restoring is offered only without fixed-data errors and in Tune mode, and only when
        /// something actually differs from fixed: the whole map for all, otherwise the selection.
        /// </summary>
        protected override void SetupRestoreFixedValuesCommand()
        {
            this.CalibrationCommands.RestoreFixedValuesCommand = new RelayCommand<bool>(
                all =>
                {
                    this.ExecuteCommandAction<bool>(
                        b => this.RestoreFixedValues(all),
                        this.XAxisNormalizer?.CalibrationCommands.RestoreFixedValuesCommand,
                        this.YAxisNormalizer?.CalibrationCommands.RestoreFixedValuesCommand,
                        all);
                },
                all =>
                {
                    return this.CanExecuteCommand<bool>(b =>
                    {
                        if (this.HasFixedCalItemErrors)
                        {
                            return false;
                        }
                        if ((all ? this.IsChangedFromFixed : this.IsSelectionChangedFromFixed()) &&
                        this.CurrentDisplayMode == CalibrationDisplayMode.Tune)
                        {
                            return true;
                        }
                        return false;
                    },
                        this.XAxisNormalizer?.CalibrationCommands.RestoreFixedValuesCommand,
                        this.YAxisNormalizer?.CalibrationCommands.RestoreFixedValuesCommand,
                        all);
                });
        }

        /// <summary>
        /// This functions seeks to control how execution of the cal commands is routed to the correct TuneViewModel element.
        /// This is a kludge to get around the MVVM coding but preserve everything from a functionality perspective.
        /// </summary>
        private void ExecuteCommandAction<T>(Action<T> mapCommand, ICommand xNormCommand, ICommand yNormCommand, T parm)
        {
            // Each command's execute handler calls this; an element value not listed here throws
            // NotSupportedException.
            switch (currentSelectedElement)
            {
                case MapElementSelected.Map:
                    mapCommand?.Invoke(parm);
                    break;
                case MapElementSelected.XNormalizer:
                    xNormCommand?.Execute(parm);
                    break;
                case MapElementSelected.YNormalizer:
                    yNormCommand?.Execute(parm);
                    break;
                default:
                    throw new NotSupportedException("");
            }
        }

        /// <summary>
        /// This functions seeks to control how execution of the cal commands is routed to the correct TuneViewModel element.
        /// This is a kludge to get around the MVVM coding but preserve everything from a functionality perspective.
        /// </summary>
        private bool CanExecuteCommand<T>(Func<T, bool> mapCommandCanExecute, ICommand xNormCommand, ICommand yNormCommand, T parm)
        {
            // A missing normalizer makes the routed command unavailable instead of throwing.
            switch (currentSelectedElement)
            {
                case MapElementSelected.Map:
                    return mapCommandCanExecute(parm);
                case MapElementSelected.XNormalizer:
                    if (this.XAxisNormalizer != null)
                        return xNormCommand.CanExecute(parm);
                    break;
                case MapElementSelected.YNormalizer:
                    if (this.YAxisNormalizer != null)
                        return yNormCommand.CanExecute(parm);
                    break;
                default:
                    throw new NotSupportedException("");
            }

            return false;
        }

        public void DeselectAll()
        {
            DeselectAllEvent?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// A zero argument is refused, e.g. adding or multiplying by 0 disables the command.
        /// </summary>
        private bool CanManipulateData(double newValue)
        {
            return newValue != 0 && this.CanManipulateSelection();
        }

        private bool CanManipulateSelection()
        {
            return this.IsEnabled && this.CurrentDisplayMode == CalibrationDisplayMode.Tune && this.CurrentSelection?.SelectedIndexes.Count() > 0;
        }

        /// <summary>
        /// Undo and redo are wrapped in queued updates so the many cell changes of one undo step
        /// raise a single notification.
        /// </summary>
        protected override void SetupUndoCommand()
        {
            this.CalibrationCommands.UndoCommand = new RelayCommand(() =>
            {
                EnableQueuedUpdates(true);
                UndoManager.GlobalUndoManager.Undo(this.Data);
                EnableQueuedUpdates(false);
            },
                () => { return this.IsEnabled; });
        }

        protected override void SetupRedoCommand()
        {
            this.CalibrationCommands.RedoCommand = new RelayCommand(() =>
            {
                EnableQueuedUpdates(true);
                UndoManager.GlobalUndoManager.Redo(this.Data);
                EnableQueuedUpdates(false);
            },
                () => { return this.IsEnabled; });
        }

        /// <summary>
        /// The argument is not read: the first call starts queuing and the next one flushes. The
        /// queued cells are copied out and the queue set to null before NotifyItemsChanged, so
        /// IsQueueingUpdates is already false while listeners handle the batch.
        /// </summary>
        protected void EnableQueuedUpdates(bool pbEnable)
        {
            if (QueuedUpdates == null)
            {
                QueuedUpdates = new HashSet<MapValueViewModel>();
            }
            else
            {
                IList queuedItems = QueuedUpdates.ToList();

                QueuedUpdates.Clear();
                QueuedUpdates = null;
                NotifyItemsChanged(queuedItems);
            }
        }

        /// <summary>
        /// Paste commands are enabled when the map is enabled, in Tune mode, and the clipboard data
        /// format is not the "NULL" marker; the clipboard is read on each query.
        /// </summary>
        protected override Func<bool> PasteCommandsCanExecute(object a)
        {
            return () =>
            {
                var mapData = ClipboardHelper.GetParameterData();
                return this.IsEnabled && mapData.SourceDataFormat != "NULL" && this.CurrentDisplayMode == CalibrationDisplayMode.Tune;
            };
        }

        protected override void SetupCopyCommand()
        {
            this.CalibrationCommands.CopyCommand = new AsyncRelayCommand(async _ => await Copy(this.MultipleSelectionCopyErrorCallback, this.CurrentDisplayMode));
        }

        /// <summary>
        /// Records an undo step only when the value really changes. Both closures set the cell in
        /// the tuned Map's value table and in the view model, with WatchForChanges off while they
        /// run, and then announce the cell.
        /// </summary>
        public void AddUndoRedoActions(MapValueViewModel value, double ldOldValue, double ldNewValue)
        {
            Map lCalItem = (Map)this.TunableCalItem;
            if (ldOldValue != ldNewValue)
            {
                Action redoAction = () =>
                {
                    WatchForChanges = false;
                    lCalItem.Values.Rows[value.Row][value.Column] = ldNewValue;
                    value.CurrentValue = ldNewValue;
                    NotifyItemsChanged(new List<MapValueViewModel> { value });
                    WatchForChanges = true;
                };

                Action undoAction = () =>
                {
                    WatchForChanges = false;
                    lCalItem.Values.Rows[value.Row][value.Column] = ldOldValue;
                    value.CurrentValue = ldOldValue;
                    NotifyItemsChanged(new List<MapValueViewModel> { value });
                    WatchForChanges = true;
                };

                CalUndoableAction undoEdit = new CalUndoableAction(redoAction, undoAction, this.Name);
                this.UpdateUndoManager(undoEdit);
            }
        }

        /// <summary>
        /// While a transaction is open, actions are collected into it so a bulk edit undoes as one
        /// step; otherwise each action goes straight to the base undo handling.
        /// </summary>
        public override void UpdateUndoManager(IUniversalUndoableCommand pUndoableAction)
        {
            if (_undoTransaction != null)
            {
                _undoTransaction.AddUndo(pUndoableAction);
            }
            else
            {
                base.UpdateUndoManager(pUndoableAction);
            }
        }

        /// <summary>
        /// Records the undo step before assigning, so the old value captured is the one shown
        /// before this edit.
        /// </summary>
        private void ModifyValue(MapValueViewModel mapValue, double pNewValue)
        {
            this.AddUndoRedoActions(mapValue, mapValue.CurrentValue, pNewValue);
            mapValue.CurrentValue = pNewValue;
        }
    }
}
