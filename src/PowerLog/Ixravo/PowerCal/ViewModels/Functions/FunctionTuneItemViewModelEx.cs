using Index = UtilsStd.Index;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

using Calibrations;
using Calibrations.CalibrationItems;
using Calibrations.CalibrationItems.EventArgs;
using Calibrations.Exceptions;
using Calibrations.Interfaces;

using Microsoft.Toolkit.Mvvm.Input;

using PowerCalViewModels.Replay;

using Ixravo.Math;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Maps;
using Ixravo.PowerCal.ViewModels.TuneItemDataModels;
using Ixravo.UI.Utils;
using Ixravo.UI.Utils.WpfClipboard;
using Ixravo.Utils;
using Ixravo.Utils.Interfaces;

namespace Ixravo.PowerCal.ViewModels.Functions
{
    /// <summary>
    /// This version of the FunctionTuneItemViewModel, separates the key and value column onto separate display pages. This class also
    /// handles copy/paste with rows out of order (descending rows order) if needed by a calibration 
    /// </summary>
    public class FunctionTuneItemViewModelEx : BaseTuneItemViewModel, IDeselectable
    {
        #region Member Variables

        /// <summary>
        /// The current selection in the grid
        /// </summary>
        private SelectionInformation _currentSelection;

        /// <summary>
        /// The a read only mode (ViewModelCalUpdateReadOnly)
        /// </summary>
        private bool _readOnlyMode;

        /// <summary>
        /// Holds the max value of the key column tune column. This is used for the heat map
        /// </summary>
        private double _keyColumnMax;

        /// <summary>
        /// Hold the minimum value of the tune key column. This is used to calculate the heat map
        /// </summary>
        private double _keyColumnMin;

        /// <summary>
        /// Hold the minimum value of the fixed key column. This is used to calculate the heat map
        /// </summary>
        private double _fixedKeyColumnMin;

        /// <summary>
        /// Hold the maximum value of the fixed key column. This is used to calculate the heat map
        /// </summary>
        private double _fixedKeyColumnMax;

        /// <summary>
        /// Hold the minimum value of the fixed value column. This is used to calculate the heat map
        /// </summary>
        private double _fixedValueColumnMin;

        /// <summary>
        /// Hold the maximum value of the fixed value column. This is used to calculate the heat map
        /// </summary>
        private double _fixedValueColumnMax;

        /// <summary>
        /// Holds the max value of the value column tune column. This is used for the heat map
        /// </summary>
        private double _valueColumnMax;

        /// <summary>
        /// Hold the minimum value of the tune value column. This is used to calculate the heat map
        /// </summary>
        private double _valueColumnMin;
        private double _currentValueColumnMin;

        /// <summary>
        /// The datatype of the keycolumn
        /// </summary>
        private Type _keyColumnDataType;

        /// <summary>
        /// The datatype of the valuecolumn
        /// </summary>
        private Type _valueColumnDataType;

        private int _keysColumnIndex;
        private int _valuesColumnIndex;

        /// <summary>
        /// Holds a collection of all the cell viewmodels regardless of displaymode
        /// </summary>
        private List<ICellValueViewModel> _valueViewModelsCollection;

        /// <summary>
        /// The table of cell viewmodels the grid binds to
        /// </summary>
        private DataTable _functionTunableValuesTable;

        /// <summary>
        /// Flag to tell if ths cleanup function has been called
        /// </summary>
        private bool _disposed;

        #endregion Member Variables

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionTuneItemViewModelEx" /> class
        /// </summary>
        /// <param name="pData">The function data to use for this viewmodel</param>
        public FunctionTuneItemViewModelEx(FunctionDataEx pData) : base(pData)
        {
            _currentSelection = new SelectionInformation(new Index[0], false);
            _valueViewModelsCollection = new List<ICellValueViewModel>();
            _readOnlyMode = false;

            KeysColumnIndex = 1;
            ValuesColumnIndex = 0;

            _fixedKeyColumnMax = Double.NaN;
            _fixedValueColumnMax = Double.NaN;
            _keyColumnMax = Double.NaN;
            _valueColumnMax = Double.NaN;

            ValueColumnList = new List<ICellValueViewModel>();

            LoadFunctionValues();

            if (TunableCalItem.KeyColumn != null)
            {
                TunableCalItem.KeyColumn.PropertyChanged += HandleColumnPropertyChanged;
            }

            TunableCalItem.ValueColumn.PropertyChanged += HandleColumnPropertyChanged;

            PropertyChanged += HandleBasePropertyChanged;

            TunableCalItem.PreviewValueChange += HandlePreviewValueChange;
        }

        #endregion Constructor(s)

        #region Properties

        #region Public Bulk MinMax Values

        /// <summary>
        /// Gets or sets the max value of the current function
        /// </summary>
        public double ValueColumnMax
        {
            get => _valueColumnMax;

            set
            {
                if (_valueColumnMax != value)
                {
                    _valueColumnMax = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the min value of the current function
        /// </summary>
        public double ValueColumnMin
        {
            get => _valueColumnMin;

            set
            {
                if (_valueColumnMin != value)
                {
                    _valueColumnMin = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the max value of the current functions key column
        /// </summary>
        public double KeyColumnMax
        {
            get => _keyColumnMax;

            set
            {
                if (_keyColumnMax != value)
                {
                    _keyColumnMax = value;
                    NotifyPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Gets or sets the min value of the current functions key column
        /// </summary>
        public double KeyColumnMin
        {
            get => _keyColumnMin;

            set
            {
                if (_keyColumnMin != value)
                {
                    _keyColumnMin = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the min value of the fixed function's key column
        /// </summary>
        public double FixedKeyColumnMin
        {
            get => _fixedKeyColumnMin;

            set
            {
                if (_fixedKeyColumnMin != value)
                {
                    _fixedKeyColumnMin = value;
                    NotifyPropertyChanged();
                }
            }
        }


        /// <summary>
        /// Gets or sets the max value of the fixed function's key column
        /// </summary>
        public double FixedKeyColumnMax
        {
            get => _fixedKeyColumnMax;

            set
            {
                if (_fixedKeyColumnMax != value)
                {
                    _fixedKeyColumnMax = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the min value of the fixed function's value column
        /// </summary>
        public double FixedValueColumnMin
        {
            get => _fixedValueColumnMin;

            set
            {
                if (_fixedValueColumnMin != value)
                {
                    _fixedValueColumnMin = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the max value of the fixed function's value column
        /// </summary>
        public double FixedValueColumnMax
        {
            get => _fixedValueColumnMax;

            set
            {
                if (_fixedValueColumnMax != value)
                {
                    _fixedValueColumnMax = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the min value of the current display mode column
        /// </summary>
        public double CurrentValueColumnMin
        {
            get
            {
                switch (CurrentDisplayMode)
                {
                    case CalibrationDisplayMode.Tune:
                        return ValueColumnMin;

                    case CalibrationDisplayMode.Fixed:
                        return FixedValueColumnMin;

                    default:
                        return double.NaN;
                }
            }
            set
            {

                if (_currentValueColumnMin != value)
                {
                    _currentValueColumnMin = value;
                    NotifyPropertyChanged();
                }
            }
        }

        #endregion Public Bulk MinMax Values

        /// <summary>
        /// Occurs when [deselect all event]
        /// </summary>
        public event EventHandler DeselectAllEvent;

        /// <summary>
        /// Gets a value indicating whether [read only mode]
        /// </summary>
        public bool IsReadOnly { get => _readOnlyMode || TunableCalItem?.CanBeModified() == false; set { if (value != _readOnlyMode) { _readOnlyMode = value; NotifyPropertyChanged(); } } }

        /// <summary>
        /// Gets the tunable calitem
        /// </summary>
        public new Function TunableCalItem => (Function)base.TunableCalItem;

        /// <summary>
        /// Gets the fixed calitem
        /// </summary>
        public new Function FixedCalItem => (Function)base.FixedCalItem;

        /// <summary>
        /// Gets the data item
        /// </summary>
        public new FunctionDataEx Data => (FunctionDataEx)base.Data;

        #region Data Column properties

        /// <summary>
        /// Gets or sets the column index to use for the keys column in the grid
        /// </summary>
        public int KeysColumnIndex
        {
            get => _keysColumnIndex;

            set
            {
                if (value != _keysColumnIndex)
                {
                    _keysColumnIndex = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the column index to use for the values column in the grid
        /// </summary>
        public int ValuesColumnIndex
        {
            get => _valuesColumnIndex;

            set
            {
                if (value != _valuesColumnIndex)
                {
                    _valuesColumnIndex = value;
                    NotifyPropertyChanged();
                }
            }
        }

        #endregion Data Column properties

        /// <summary>
        /// Gets or sets the current selection
        /// </summary>
        public SelectionInformation CurrentSelection
        {
            get => _currentSelection;
            set
            {
                _currentSelection = value;

                if (_currentSelection.SelectedIndexes.Count() == 1)
                {
                    SetFirstSelectedCell(_currentSelection.SelectedIndexes.ToList()[0]);
                }

                NotifyPropertyChanged();
                CalibrationCommands.RaiseAllCanExecuteChangedEvents();
            }
        }



        /// <summary>
        /// Gets all the values in the function
        /// </summary>
        public DataTable FunctionValues
        {
            get => _functionTunableValuesTable;
            private set
            {
                if (_functionTunableValuesTable != value)
                {
                    _functionTunableValuesTable = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the list of values in the function to use for the dummy column
        /// </summary>
        public IReadOnlyList<ICellValueViewModel> DummyColumn { get; private set; }

        /// <summary>
        /// Gets a boolean indicating if the current function instance has errors associated with its fixed values counterpart
        /// </summary>
        public override bool HasFixedCalItemErrors
        {
            get => Data.HasFixedCalItemErrors;
            set => Data.HasFixedCalItemErrors = value;
        }

        /// <summary>
        /// Gets or sets the list of value viewmodels using in value column
        /// </summary>
        public List<ICellValueViewModel> ValueColumnList { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Sets up the first selected cell
        /// </summary>
        /// <param name="index">The selected index</param>
        private void SetFirstSelectedCell(Index index)
        {
            FireSelectedTuneValueChanged((ICellValueViewModel)FunctionValues.Rows[index.Y][index.X]);
        }

        /// <summary>
        /// Gets a list of the selected items in the function array
        /// </summary>
        /// <returns>A readonly list of the functions values that are selected</returns>
        public List<ICellValueViewModel> GetSelectedItems()
        {
            List<ICellValueViewModel> selectedColumn = new List<ICellValueViewModel>();

            foreach (Index index in CurrentSelection.SelectedIndexes.OrderBy(x => x.Y))
            {
                selectedColumn.Add((ICellValueViewModel)FunctionValues.Rows[index.Y][index.X]);
            }

            return selectedColumn;
        }
        /// <summary>
        /// Creates the Linear Blend command
        /// </summary>
        private void SetupBlendCommand()
        {
            CalibrationCommands.LinearBlendCommand = new RelayCommand<string>(a => { Blend(GetSelectedItems()); },
                                    a =>
                                    {
                                        if (!IsReadOnly
                                            && CurrentSelection.SelectionXLength == 1
                                            && CurrentDisplayMode == CalibrationDisplayMode.Tune
                                            && CurrentSelection.SelectionYLength > 2
                                            && (CurrentSelection.SelectedIndexes.All(sc => sc.X == ValuesColumnIndex)
                                                || CurrentSelection.SelectedIndexes.All(sc => sc.X == KeysColumnIndex)))
                                        {
                                            Index firstIndex = CurrentSelection.SelectedIndexes.First();

                                            if (((ICellValueViewModel)FunctionValues.Rows[firstIndex.Y][firstIndex.X]).Value.GetType() == typeof(double))
                                            {
                                                return true;
                                            }
                                        }

                                        return false;
                                    });
        }

        /// <summary>
        /// Linear Blend the passed values
        /// </summary>
        /// <param name="pItems">The list of values to Linear Blend</param>
        protected void Blend(IList<ICellValueViewModel> pItems)
        {
            if (pItems == null
                || pItems.FirstOrDefault()?.Value.GetType() != typeof(double))
            {
                return;
            }

            double[] lValues = new double[pItems.Count];

            for (int lIdx = 0; lIdx < lValues.Length; lIdx++)
            {
                lValues[lIdx] = (double)pItems[lIdx].Value;
            }

            DataSmoothing.LinearBlend(lValues, 0, lValues.Length - 1);

            StartUndoTransaction();

            for (int i = 0; i < lValues.Length; i++)
            {
                pItems[i].Value = lValues[i];
            }

            EndUndoTransaction();
        }

        /// <summary>
        /// Starts the undo transaction
        /// </summary>
        public void StartUndoTransaction()
        {
            Data.StartUndoTransaction();
        }

        /// <summary>
        /// Ends the undo transaction
        /// </summary>
        public void EndUndoTransaction()
        {
            Data.EndUndoTransaction();
        }

        /// <summary>
        /// Load all the values inside the function calibration item
        /// this builds the DataColumns the DataGrid binds to in the UI
        /// </summary>
        private void LoadFunctionValues()
        {
            Type _cellViewModelOpenType = typeof(CellValueViewModel<>);

            _keyColumnDataType = TunableCalItem?.KeyColumn?.GetType().GetGenericArguments()[0];
            _valueColumnDataType = TunableCalItem?.ValueColumn?.GetType().GetGenericArguments()[0];

            Type[] keyType = null;
            Type[] valueType = null;
            Type[] dummyType = new Type[] { typeof(double) };

            DataTable functionTunableValuesTable = new DataTable();
            DataColumn keysDataColumn = null, valuesDataColumn = null;

            List<ICellValueViewModel> dummyColumnList = null;

            _valueViewModelsCollection.Clear();
            ValueColumnList.Clear();

            if (_functionTunableValuesTable != null)
            {
                _functionTunableValuesTable?.Clear();
                _functionTunableValuesTable?.Columns.Clear();
                _functionTunableValuesTable = null;
            }

            if (TunableCalItem?.KeyColumn != null)
            {
                keyType = new Type[] { _keyColumnDataType };
                keysDataColumn = new DataColumn("keys_col", _cellViewModelOpenType.MakeGenericType(keyType));
                functionTunableValuesTable.Columns.Add(keysDataColumn);

                if (_keyColumnDataType != typeof(double))
                {
                    dummyColumnList = new List<ICellValueViewModel>();
                }
            }
            else
            {
                dummyColumnList = new List<ICellValueViewModel>();
            }

            if (TunableCalItem?.ValueColumn != null)
            {
                valueType = new Type[] { _valueColumnDataType };
                valuesDataColumn = new DataColumn("values_col", _cellViewModelOpenType.MakeGenericType(valueType));
                functionTunableValuesTable.Columns.Add(valuesDataColumn);
            }

            if (functionTunableValuesTable.Columns.Count > 0)
            {
                object[] lItems = new object[functionTunableValuesTable.Columns.Count];
                ICellValueViewModel lCellValueViewModel;

                long keySize = (TunableCalItem.KeyColumn?.DataSize ?? 1) + (TunableCalItem.KeyColumn?.Step ?? 0);
                long valueSize = TunableCalItem.ValueColumn.DataSize + TunableCalItem.ValueColumn.Step;

                int lIndex = 0;
                int lCount = TunableCalItem.Count;
                int lDirection = 1;

                // Quadrant 1 functions are displayed in descending row order
                if (TunableCalItem.Quadrant == 1)
                {
                    lIndex = TunableCalItem.Count - 1;
                    lCount = -1;
                    lDirection = -1;
                }

                for (int columnIndex = lIndex; columnIndex != lCount; columnIndex += lDirection)
                {
                    int lTransferArrayIdx = 0;

                    // KeyType column
                    if (keyType != null)
                    {
                        lCellValueViewModel = (ICellValueViewModel)Activator.CreateInstance(_cellViewModelOpenType.MakeGenericType(keyType),
                            this,
                            TunableCalItem.KeyColumn,
                            FixedCalItem?.KeyColumn,
                            TunableCalItem.KeyColumn.GetAt(columnIndex),
                            FixedCalItem?.KeyColumn?.GetAt(columnIndex),
                            TunableCalItem.KeyColumn.Address + keySize * columnIndex,
                            CurrentDisplayMode);

                        lItems[lTransferArrayIdx++] = lCellValueViewModel;
                        _valueViewModelsCollection.Add(lCellValueViewModel);
                    }

                    // Dummy Column
                    if (dummyColumnList != null)
                    {
                        lCellValueViewModel = (ICellValueViewModel)Activator.CreateInstance(_cellViewModelOpenType.MakeGenericType(dummyType),
                                                 this,
                                                 Data.DummyColumn,
                                                 Data.DummyColumn,
                                                 Data.DummyColumn.GetAt(columnIndex),
                                                 Data.DummyColumn.GetAt(columnIndex),
                                                 -1,
                                                 CurrentDisplayMode);
                        dummyColumnList.Add(lCellValueViewModel);
                    }

                    // Values Column
                    if (valueType != null)
                    {
                        lCellValueViewModel = (ICellValueViewModel)Activator.CreateInstance(_cellViewModelOpenType.MakeGenericType(valueType),
                                                  this,
                                                  TunableCalItem.ValueColumn,
                                                  FixedCalItem?.ValueColumn,
                                                  TunableCalItem.ValueColumn.GetAt(columnIndex),
                                                  FixedCalItem?.ValueColumn?.GetAt(columnIndex),
                                                  TunableCalItem.ValueColumn.Address + valueSize * columnIndex,
                                                  CurrentDisplayMode);

                        lItems[lTransferArrayIdx++] = lCellValueViewModel;
                        _valueViewModelsCollection.Add(lCellValueViewModel);

                        ValueColumnList.Add(lCellValueViewModel);
                    }

                    functionTunableValuesTable.Rows.Add(lItems);
                }

                if (keysDataColumn != null)
                {
                    keysDataColumn.SetOrdinal(KeysColumnIndex);
                }

                valuesDataColumn.SetOrdinal(ValuesColumnIndex);
            }

            FunctionValues = functionTunableValuesTable;
            DummyColumn = dummyColumnList;

            ScanForDifferences();

            UpdateMaxMinValues();
        }

        /// <summary>
        /// Does the arithmetic function for Add, Subtract, Multiply, Divide and Set value
        /// 
        /// </summary>
        /// <param name="actionType">The action that is executing for replay</param>
        /// <param name="amt">Amount to add</param>
        private void DoArithmetic(ArithmeticActions actionType, double amt)
        {
            var action = new ReplayableArithmeticAction(actionType, amt, this, CurrentSelection);

            ActionReplayService.Push(action);

            action.ApplyTo(this);
        }

        /// <summary>
        /// Checks to see if we can manipulate the data or not
        /// </summary>
        /// <param name="newValue">Value to be used in arthimetic</param>
        /// <returns>true if we can manipulate the data</returns>
        private bool CanManpulateData(double newValue)
        {
            return !IsReadOnly && newValue != 0 &&
                        CurrentDisplayMode == CalibrationDisplayMode.Tune &&
                        CurrentSelection.SelectedIndexes.Count() > 0;
        }

        /// <summary>
        /// Copies the data into the copy buffer using the PowerCal ClipboardHelper class
        /// </summary>
        /// <param name="displayMode">The display mode being used to copy</param>
        /// <param name="multipleSelectionCopyErrorCallback">The calback for a multiple selection error</param>
        public async Task Copy(Func<Task> multipleSelectionCopyErrorCallback, CalibrationDisplayMode displayMode)
        {
            if (CurrentSelection.HasMultipleSelections)
            {
                // Error out and Notify the user
                await multipleSelectionCopyErrorCallback.Invoke();
                return;
            }

            double[,] lCopiedData = new double[CurrentSelection.SelectionXLength, CurrentSelection.SelectionYLength];
            for (int rowIndex = 0; rowIndex < CurrentSelection.SelectionYLength; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < CurrentSelection.SelectionXLength; columnIndex++)
                {
                    object lValue = ((ICellValueViewModel)_functionTunableValuesTable.Rows[CurrentSelection.TopLeftAnchor.Y + rowIndex][CurrentSelection.TopLeftAnchor.X + columnIndex]).Value;

                    if (typeof(double) == lValue?.GetType()) // Raw copy of the value
                    {
                        lCopiedData[columnIndex, rowIndex] = (double)lValue;
                    }
                    else // just copy a NaN to paste raw types
                    {
                        lCopiedData[columnIndex, rowIndex] = Double.NaN;
                    }
                }
            }

            ClipboardHelper.SetParameterData(new ParameterClipboardData(TunableCalItem, FixedCalItem, lCopiedData, CopiedValueType.Function));
        }

        /// <summary>
        /// Copies the selection inverting the y data for cut and paste
        /// This is done so that inverted display mode can easily be cut and pasted within the same display mode.
        /// </summary>
        /// <param name="displayMode">The current display mode</param>
        /// <param name="multipleSelectionCopyErrorCallback">The callback to use when an eror with multiple selection error</param>
        public async Task CopyInverted(Func<Task> multipleSelectionCopyErrorCallback, CalibrationDisplayMode displayMode)
        {
            if (CurrentSelection.HasMultipleSelections)
            {
                // Error out and Notify the user
                await multipleSelectionCopyErrorCallback.Invoke();
                return;
            }

            double[,] lCopiedData = new double[CurrentSelection.SelectionXLength, CurrentSelection.SelectionYLength];
            for (int rowIndex = 0, inversedRow = CurrentSelection.SelectionYLength - 1; inversedRow >= 0; rowIndex++, inversedRow--)
            {
                for (int columnIndex = 0; columnIndex < CurrentSelection.SelectionXLength; columnIndex++)
                {
                    object lValue = ((ICellValueViewModel)_functionTunableValuesTable.Rows[CurrentSelection.TopLeftAnchor.Y + rowIndex][CurrentSelection.TopLeftAnchor.X + columnIndex]).Value;

                    if (typeof(double) == lValue?.GetType())
                    {
                        lCopiedData[columnIndex, inversedRow] = (double)lValue;
                    }
                    else
                    {
                        lCopiedData[columnIndex, inversedRow] = Double.NaN;
                    }
                }
            }

            ClipboardHelper.SetParameterData(new ParameterClipboardData(TunableCalItem, FixedCalItem, lCopiedData, CopiedValueType.Function));
        }

        /// <summary>
        /// Pastes the selection of cells swapping the rows taking the selection starting point as the beginning of 
        /// the source and destination rows/columns
        /// </summary>
        /// <param name="clipboardData">The data to paste into the data</param>
        private void PasteSelection(ParameterClipboardData clipboardData)
        {
            if (IsReadOnly)
            {
                return;
            }

            StartUndoTransaction();

            for (int clipboardY = 0; clipboardY < clipboardData.YAxisLength; clipboardY++)
            {
                for (int clipboardX = 0; clipboardX < clipboardData.XAxisLength; clipboardX++)
                {
                    if (!Double.IsNaN(clipboardData.Values[clipboardX, clipboardY]) &&
                        (CurrentSelection.TopLeftAnchor.Y + clipboardY) < TunableCalItem.Count &&
                        (CurrentSelection.TopLeftAnchor.X + clipboardX) < FunctionValues.Columns.Count)
                    {
                        ((ICellValueViewModel)FunctionValues.Rows[CurrentSelection.TopLeftAnchor.Y + clipboardY][CurrentSelection.TopLeftAnchor.X + clipboardX]).Value =
                            clipboardData.Values[clipboardX, clipboardY];
                    }
                }
            }

            EndUndoTransaction();
        }

        /// <summary>
        /// Pastes the selection of cells swapping the rows taking the selection starting point 
        /// as the beginning of the columns
        /// </summary>
        /// <param name="clipboardData">The data to paste into the function</param>
        private void PasteSelectionInverted(ParameterClipboardData clipboardData)
        {
            if (IsReadOnly)
            {
                return;
            }

            StartUndoTransaction();

            for (int clipboardY = 0, inversedRow = clipboardData.YAxisLength - 1; inversedRow >= 0; clipboardY++, inversedRow--)
            {
                for (int clipboardX = 0; clipboardX < clipboardData.XAxisLength; clipboardX++)
                {
                    if (!Double.IsNaN(clipboardData.Values[clipboardX, inversedRow])
                        && (CurrentSelection.TopLeftAnchor.Y + clipboardY) < TunableCalItem.Count
                        && (CurrentSelection.TopLeftAnchor.X + clipboardX) < FunctionValues.Columns.Count)
                    {
                        ((ICellValueViewModel)FunctionValues.Rows[CurrentSelection.TopLeftAnchor.Y + clipboardY][CurrentSelection.TopLeftAnchor.X + clipboardX]).Value =
                            clipboardData.Values[clipboardX, inversedRow];
                    }
                }
            }

            EndUndoTransaction();
        }

        /// <summary>
        /// Gets a list of the selected cells for use within the app
        /// </summary>
        /// <returns></returns>
        public List<ICellValueViewModel> GetSelectedCells()
        {
            var selectedCells = new List<ICellValueViewModel>();
            foreach (Index index in CurrentSelection.SelectedIndexes)
            {
                selectedCells.Add(FunctionValues.Rows[index.Y][index.X] as ICellValueViewModel);
            }

            return selectedCells;
        }

        /// <summary>
        /// Restore the tune function value to its fixed settings value
        /// </summary>
        /// <param name="pbRestoreAllValues">
        /// All the column values or just the ones selected when the command is executed
        /// </param>
        private void RestoreFixedValues(bool pbRestoreAllValues)
        {
            if (pbRestoreAllValues)
            {
                if (TunableCalItem.KeyColumn != null && TunableCalItem.KeyColumn.CanBeModified()
                    && FixedCalItem?.KeyColumn != null)
                {
                    StartUndoTransaction();

                    for (int i = 0; i < TunableCalItem.Count; ++i)
                    {
                        TunableCalItem.KeyColumn[i] = FixedCalItem.KeyColumn[i];
                    }

                    EndUndoTransaction();
                }

                if (FixedCalItem != null)
                {
                    StartUndoTransaction();

                    for (int i = 0; i < TunableCalItem.Count; ++i)
                    {
                        TunableCalItem.ValueColumn[i] = FixedCalItem.ValueColumn[i];
                    }

                    EndUndoTransaction();
                }
            }
            else
            {
                StartUndoTransaction();

                GetSelectedFunctionValues().ForEach(v =>
                {
                    v.Value = v.FixedValue.Value;
                    return;
                });

                EndUndoTransaction();
            }
        }

        /// <summary>
        /// Calculates the MinMax values for all the columns in the tune calibration item
        /// </summary>
        public void CalculateTuneMinMax()
        {
            double Min, Max;

            // If we have a key column, set the tune key column min + max values for the heat map color scales
            if (_keyColumnDataType != null && TunableCalItem?.KeyColumn != null)
            {
                CalculateColumnMinMax(TunableCalItem.KeyColumn, out Min, out Max);
                KeyColumnMax = Max;
                KeyColumnMin = Min;
            }
            else // We do not have a key column. Set the tune key column min + max values for the heat map color scales to zero
            {
                KeyColumnMax = 0;
                KeyColumnMin = 0;
            }

            // If we have a value column, set the tune value column min + max values for the heat map color scales
            if (_valueColumnDataType != null)
            {
                CalculateColumnMinMax(TunableCalItem.ValueColumn, out Min, out Max);
                ValueColumnMax = Max;
                ValueColumnMin = Min;
            }
        }

        /// <summary>
        /// Calculates the MinMax values for all the columns in the fixed calibration item
        /// </summary>
        private void CalculateFixedMinMax()
        {
            double Min, Max;

            // If we have a key column, set the fixed key column min + max values for the heat map color scales
            if (_keyColumnDataType != null && FixedCalItem?.KeyColumn != null)
            {
                CalculateColumnMinMax(FixedCalItem.KeyColumn, out Min, out Max);
                FixedKeyColumnMax = Max;
                FixedKeyColumnMin = Min;
            }
            else // We do not have a key column. Set the fixed key column min + max values for the heat map color scales to zero
            {
                FixedKeyColumnMax = 0;
                FixedKeyColumnMin = 0;
            }

            // If we have a value column, set the fixed value column min + max values for the heat map color scales
            if (_valueColumnDataType != null && FixedCalItem != null)
            {
                CalculateColumnMinMax(FixedCalItem.ValueColumn, out Min, out Max);
                FixedValueColumnMax = Max;
                FixedValueColumnMin = Min;
            }
        }

        public void UpdateMaxMinValues()
        {
            CalculateTuneMinMax();
            CalculateFixedMinMax();
        }

        /// <summary>
        /// Calculates the min/max values in the tune cal item for the heat map
        /// </summary>
        /// <param name="pColumn">The column to calculate the min/max values for</param>
        /// <param name="pdMin">The min value in the column</param>
        /// <param name="pdMax">The max value in the column</param>
        private void CalculateColumnMinMax(IColumn pColumn, out double pdMin, out double pdMax)
        {
            if (pColumn == null)
            {
                pdMin = Double.NaN;
                pdMax = Double.NaN;
                return;
            }

            // If the col item is not an IConvertible or is string we can't compute min/max, so just assume double.Nan
            Type columnType = pColumn.GetType().GetGenericArguments()[0];

            if (typeof(IConvertible).IsAssignableFrom(columnType) && columnType != typeof(string))
            {
                try
                {
                    ICellValueViewModel[] columnOrder = new ICellValueViewModel[pColumn.Count];

                    for (int i = 0; i < pColumn.Count; i++)
                    {
                        INotifiablePrimitive lTmp = pColumn.GetAt(i);
                        columnOrder[i] = _valueViewModelsCollection.First(x => x.TuneValue == lTmp
                                                                            || x.FixedValue == lTmp);
                    }

                    IComparable Min = (IComparable)columnOrder[0].Value;
                    IComparable Max = Min;

                    foreach (IComparable val in
                              columnOrder.Select(x => x.Value))
                    {
                        if (Min.CompareTo(val) > 0)
                        {
                            Min = val;
                        }

                        if (Max.CompareTo(val) < 0)
                        {
                            Max = val;
                        }
                    }

                    pdMax = Convert.ToDouble(Max);
                    pdMin = Convert.ToDouble(Min);
                }
                catch (Exception)
                {
                    // Continue with no min/max so that the tune file open process isn't broken
                    pdMax = double.NaN;
                    pdMin = double.NaN;
                }
            }
            else
            {
                pdMax = double.NaN;
                pdMin = double.NaN;
            }
        }

        /// <summary>
        /// Handle fixed item modified
        /// </summary>
        /// <param name="sender">The item sending the event</param>
        /// <param name="e">The event arguments</param>
        private void FunctionDataFixedItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Data.FixedItem))
            {
                if (Data.FixedItem == null)
                {
                    InvalidateFixedCalItem();
                    CurrentDisplayMode = CalibrationDisplayMode.Tune;
                }
                else if (!UpdateFixedCalItem(Data.FixedItem, out CalibrationItemException lError))
                {
                    CurrentDisplayMode = CalibrationDisplayMode.Tune;
                    throw lError;
                }
            }
        }

        /// <summary>
        /// Enable or disable the heatmap. The current value sets if the heatmap is currently enabled.
        /// </summary>
        /// <param name="enable">flag if we need to enable or disable current state of the heat map</param>
        public void EnableHeatMap(bool enable)
        {
            if (enable != IsHeatMapEnabled)
            {
                ToggleHeatMap();
            }
        }

        /// <summary>
        /// Handles the property changed in this viewmodel
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">the args for the event</param>
        private void HandleBasePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FixedCalItem))
            {
                LoadFunctionValues();
            }
            else if (e.PropertyName == nameof(TunableCalItem))
            {
                LoadFunctionValues();
            }
            else if (e.PropertyName == nameof(CurrentDisplayMode))
            {
                _valueViewModelsCollection.ForEach(x => x.CurrentDisplayMode = CurrentDisplayMode);
                UpdateMaxMinValues();
            }
            else if (e.PropertyName == nameof(IsEnabled))
            {
                NotifyPropertyChanged(nameof(IsReadOnly));
            }
        }

        /// <summary>
        /// Handle tune or fixed item modified
        /// </summary>
        /// <param name="sender">The item sending the event</param>
        /// <param name="e">The event arguments</param>
        private void HandleColumnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((sender == TunableCalItem?.KeyColumn || sender == TunableCalItem?.ValueColumn)
                && e.PropertyName == nameof(TunableCalItem.ValueColumn.Values))
            {
                ScanForDifferences();
                UpdateMaxMinValues();
                FireTuneValueChanged(this, new PropertyChangedEventArgs(nameof(TunableCalItem.ValueColumn.Values)));
            }
        }

        /// <summary>
        /// Preview changes to a value. Check to see if the type of the column is a double and if so
        /// Convert the value into a double. If the value can't be converted, the change is cancelled.
        /// </summary>
        /// <param name="sender">The sending of the event</param>
        /// <param name="e">The args for the event</param>
        private void HandlePreviewValueChange(object sender, PreviewFunctionValueChangedEventArgs e)
        {
            if (e.Column.GetValueType() == typeof(double))
            {
                //  Run this to verify that the value we are setting is well behaved before we update the UI.
                try
                {
                    double conversionTestValue = Convert.ToDouble(e.NewValue);
                    double rawConvertTest = e.Column.Conversion?.ToRaw(e.Column.DataType, conversionTestValue) ?? conversionTestValue;
                    conversionTestValue = e.Column.Conversion?.ToPhysical(rawConvertTest) ?? rawConvertTest;
                }
                catch (Exception)
                {
                    e.CancelChange = true;
                }
            }
        }

        /// <summary>
        /// Deselect all the items through the event
        /// </summary>
        public void DeselectAll()
        {
            DeselectAllEvent?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// Setup Undo Command
        /// </summary>
        protected override void SetupUndoCommand()
        {
            CalibrationCommands.UndoCommand = new RelayCommand<object>(a => UndoManager.GlobalUndoManager.Undo(Data),
                canExecute => !IsReadOnly);
        }

        /// <summary>
        /// Setup Redo command
        /// </summary>
        protected override void SetupRedoCommand()
        {
            CalibrationCommands.RedoCommand = new RelayCommand<object>(a => UndoManager.GlobalUndoManager.Redo(Data),
                canExecute => !IsReadOnly);
        }

        /// <summary>
        /// Set up the calibration commands wrt to tuning
        /// </summary>
        protected override void SetUpTuningCommands()
        {
            base.SetUpTuningCommands();
            SetupBlendCommand();
            SetupCopyCommand();
            SetupCopyInvertedCommand();
            SetupPasteCommand();
            SetupPasteAndAddCommand();
            SetupPasteAndSubtractCommand();
            SetupPasteAndOffsetPctCommand();
            SetupPasteAndOffset50PctCommand();
            SetupPasteAndMultiplyCommand();
            SetupPasteMultiply10PctCommand();
            SetupPasteMultiply50PctCommand();
            SetupPasteMultiplyCustomPctCommand();
            SetupPasteInvertedCommand();
        }


        /// <summary>
        /// Setup the Paste Inverted command
        /// The paste inverted command will paste the values in inverse order
        /// starting with the bottom rows first
        /// </summary>
        private void SetupPasteInvertedCommand()
        {
            CalibrationCommands.PasteInvertedCommand = CreatePastingCommand(PasteInverted);  // Setup the Paste Inverted command calls PasteSelectionInverted
        }

        /// <summary>
        /// Setup the copy inverted command
        /// </summary>
        private void SetupCopyInvertedCommand()
        {
            CalibrationCommands.CopyInvertedCommand = new AsyncRelayCommand(async _ =>
            {
                await CopyInverted(MultipleSelectionCopyErrorCallback, CurrentDisplayMode);
            }, () => CurrentSelection.SelectedIndexes.Any());

        }

        /// <summary>
        /// cleanup any thing that needs to be cleaned up
        /// </summary>
        public override void CleanUp()
        {
            base.CleanUp();

            // Remove the binding so that we don't leak
            if (TunableCalItem.KeyColumn != null)
            {
                TunableCalItem.KeyColumn.PropertyChanged -= HandleColumnPropertyChanged;
            }

            TunableCalItem.ValueColumn.PropertyChanged -= HandleColumnPropertyChanged;
        }

        /// <summary>
        /// Paste's the contents of the clipboard at the first selected location
        /// </summary>
        public override async Task Paste()
        {
            // Only paste when our system is ready to accept values. No reason to paste while in fixed or compare
            if (!IsReadOnly && CurrentDisplayMode == CalibrationDisplayMode.Tune)
            {
                var clipboardData = ClipboardHelper.GetParameterData();

                // Only paste if the clipboard has a data format
                if (clipboardData.IsSingleValue)
                {
                    PasteRepeatedValue(clipboardData.Values[0, 0]);
                }
                else if (CurrentSelection.HasMultipleSelections == false)
                {
                    bool shouldPaste;
                    bool sizeException = clipboardData.YAxisLength != CurrentSelection.SelectionYLength || clipboardData.XAxisLength != CurrentSelection.SelectionXLength;

                    // Single cell paste will paste regardless of size
                    if (CurrentSelection.IsSingleCellSelected || !sizeException)
                    {
                        shouldPaste = true;
                    }
                    else
                    {
                        shouldPaste = await SelectionSizeMismatchWarningHandler();
                    }

                    if (shouldPaste)
                    {
                        PasteSelection(clipboardData);
                    }
                }
                else
                {
                    await InvalidPasteSelectionRegionErrorHandler();
                }
            }
        }

        /// <summary>
        /// Pastes the contents of the clipboard at the first selected location
        /// while inverting the rows. Therefore, we copy the row data in descedning/the 
        /// opposite order to account for cut and paste in inverted mode
        /// </summary>
        public async Task PasteInverted()
        {
            // Only paste when our system is ready to accept values. No reason to paste while in fixed or compare
            if (!IsReadOnly && CurrentDisplayMode == CalibrationDisplayMode.Tune)
            {
                var clipboardData = ClipboardHelper.GetParameterData();

                // Only paste if the clipboard has a data format
                if (clipboardData.IsSingleValue)
                {
                    PasteRepeatedValue(clipboardData.Values[0, 0]);
                }
                else if (CurrentSelection.HasMultipleSelections == false)
                {
                    bool shouldPaste;
                    bool sizeException = clipboardData.YAxisLength != CurrentSelection.SelectionYLength || clipboardData.XAxisLength != CurrentSelection.SelectionXLength;

                    // Single cell paste will paste regardless of size
                    if (CurrentSelection.IsSingleCellSelected || !sizeException)
                    {
                        shouldPaste = true;
                    }
                    else
                    {
                        shouldPaste = await SelectionSizeMismatchWarningHandler();
                    }

                    if (shouldPaste)
                    {
                        PasteSelectionInverted(clipboardData);
                    }
                }
                else
                {
                    await InvalidPasteSelectionRegionErrorHandler();
                }
            }
        }

        /// <summary>
        /// Pastes a repeated value for a a range of cells in the grid
        /// </summary>
        /// <param name="pasteValue">The new value to apply to the selected cells</param>
        private void PasteRepeatedValue(double pasteValue)
        {
            if (IsReadOnly || Double.IsNaN(pasteValue))
            {
                return;
            }

            StartUndoTransaction();

            List<ICellValueViewModel> selectedCells = GetSelectedCells();

            foreach (ICellValueViewModel cellToChange in selectedCells)
            {
                cellToChange.Value = pasteValue;
            }

            EndUndoTransaction();
        }

        /// <summary>
        /// Paste the calibration data using modified values using the modifier func
        /// </summary>
        /// <param name="modifier">The function to apply to each pasted value</param>
        public override async Task PasteWithModifier(Func<double, double, double> modifier)
        {
            // Only paste when our system is ready to accept values. No reason to paste while in fixed or compare
            if (!IsReadOnly && CurrentDisplayMode == CalibrationDisplayMode.Tune)
            {
                var clipboardData = ClipboardHelper.GetParameterData();
                int indexToUpdate;

                void Update(IColumn column, Index clipboardIndex, Index selectionIndex)
                {
                    if (column == null || !(column is Column<double>))
                    {
                        return;
                    }

                    if (TunableCalItem.Quadrant == 1)
                    {
                        indexToUpdate = System.Math.Abs(selectionIndex.Y - (column.Count - 1));
                    }
                    else
                    {
                        indexToUpdate = selectionIndex.Y;
                    }

                    double currentVal = (double)column[indexToUpdate];
                    double newSettingValue = modifier(currentVal, clipboardData.Values[clipboardIndex.X, clipboardIndex.Y]);
                    column[indexToUpdate] = newSettingValue;
                }

                if (clipboardData.IsSingleValue)
                {
                    StartUndoTransaction();

                    foreach (var lSelection in CurrentSelection.SelectedIndexes)
                    {
                        IColumn column = lSelection.X == KeysColumnIndex ? TunableCalItem.KeyColumn : TunableCalItem.ValueColumn;
                        Update(column, new Index(0, 0), lSelection);
                    }

                    EndUndoTransaction();
                }
                else if (CurrentSelection.SelectedIndexes.Count() > 0)
                {
                    bool lUpdate;
                    bool lbSelectionException = clipboardData.YAxisLength != CurrentSelection.SelectionYLength || clipboardData.XAxisLength != CurrentSelection.SelectionXLength;

                    // Single cell paste will paste regardless of size
                    if (CurrentSelection.IsSingleCellSelected || !lbSelectionException)
                    {
                        lUpdate = true;
                    }
                    else
                    {
                        lUpdate = await SelectionSizeMismatchWarningHandler();
                    }

                    if (lUpdate)
                    {
                        var lEnumerator = CurrentSelection.SelectedIndexes.GetEnumerator();
                        StartUndoTransaction();

                        for (int rowIndex = 0; rowIndex < clipboardData.YAxisLength; rowIndex++)
                        {
                            for (int columnIndex = 0; columnIndex < clipboardData.XAxisLength; columnIndex++)
                            {
                                if (!Double.IsNaN(clipboardData.Values[columnIndex, rowIndex]) &&
                                    (CurrentSelection.TopLeftAnchor.Y + rowIndex) < TunableCalItem.Count &&
                                    (CurrentSelection.TopLeftAnchor.X + columnIndex) < FunctionValues.Columns.Count)
                                {
                                    Index lTarget = new Index(CurrentSelection.TopLeftAnchor.X + columnIndex, CurrentSelection.TopLeftAnchor.Y + rowIndex);
                                    IColumn column = lTarget.X == KeysColumnIndex ? TunableCalItem.KeyColumn : TunableCalItem.ValueColumn;

                                    Update(column, new Index(columnIndex, rowIndex), lTarget);
                                }
                            }
                        }

                        EndUndoTransaction();
                    }
                }
                else
                {
                    await InvalidPasteSelectionRegionErrorHandler();
                }
            }
        }

        /// <summary>
        /// Scan for any undo/redo items
        /// </summary>
        public override void ScanForDifferences()
        {
            IsDirty = _valueViewModelsCollection.Any(x => x.IsDirty);               // Check if any of the data items have undo so that we can set the Dirty flag

            IsChangedFromFixed = _valueViewModelsCollection.Any(x => x.IsModified);
        }

        /// <summary>
        /// Set the save point for the data. This allows us to change the color of the cell 
        /// to signify that the value has been saved.
        /// </summary>
        public override void SetSavePoint()
        {
            _valueViewModelsCollection.ForEach(x => x.SetSavePoint());              // Call all the calitem viewmodel items to set the save point

            IsDirty = _valueViewModelsCollection.Any(x => x.IsDirty);               // Check to see if any of the values are missing an undo point then set the ViewModel to dirty
        }

        /// <summary>
        /// Updates the fixed calibration item with a new one. The new one must have the
        /// same dimensions as the tune one
        /// </summary>
        /// <param name="newFixedCalItem">The new item to set as the fixed calibration item</param>
        /// <param name="error">Any error we get while loading the calibration item</param>
        /// <returns>True if the fixed calibration item wa updated with the specified one. False if not.</returns>
        public override bool UpdateFixedCalItem(ICalibrationItem newFixedCalItem, out CalibrationItemException error)
        {
            error = null;
            string errorMsg = String.Empty;
            bool fixedItemUpdated = false;

            if (newFixedCalItem != null)
            {
                if (newFixedCalItem.GetType() == TunableCalItem.GetType())
                {
                    Function tuneFunc = TunableCalItem;
                    Function fixedFunc = (Function)newFixedCalItem;

                    if (tuneFunc != null
                                && tuneFunc?.Count == fixedFunc?.Count
                                && tuneFunc.Is2DFunction == fixedFunc.Is2DFunction
                                && tuneFunc.ValueColumn?.GetType() == fixedFunc.ValueColumn?.GetType()
                                && tuneFunc.KeyColumn?.GetType() == fixedFunc.KeyColumn?.GetType())
                    {
                        try
                        {
                            if (Data.FixedItem != newFixedCalItem)
                            {
                                Data.PropertyChanged -= FunctionDataFixedItemPropertyChanged;
                                Data.UpdateFixedFunctionData(fixedFunc);
                                Data.PropertyChanged += FunctionDataFixedItemPropertyChanged;
                            }

                            UpdateMaxMinValues(); // This fixes the broken heat map on calibration change between two files wtih the 
                                                  // same calibration item but still need to recompute and update

                            fixedItemUpdated = true;
                            NotifyPropertyChanged(nameof(HasFixedCalItemErrors));
                        }
                        catch (IndexOutOfRangeException)
                        {
                            errorMsg = "Fixed Function does not have the same number of rows or columns as the Tune Function.";
                        }
                        catch (Exception)
                        {
                            errorMsg = "There was an error loading the values for the Fixed Function";
                        }
                    }
                    else if (tuneFunc != null
                        && tuneFunc.Is2DFunction != fixedFunc.Is2DFunction
                        && (tuneFunc.ValueColumn?.GetType() != fixedFunc.ValueColumn?.GetType()
                        || tuneFunc.KeyColumn?.GetType() != fixedFunc.KeyColumn?.GetType()))
                    {
                        errorMsg = "Cannot compare a column with labels against a column with numbers.";
                    }
                    else
                    {
                        errorMsg = "Fixed Function does not have the same number of rows or columns as the Tune Function";
                    }
                }
                else
                {
                    errorMsg = "Fixed Item is not a Function";
                }
            }
            else
            {
                errorMsg = "Fixed function is missing";
            }

            if (!fixedItemUpdated)
            {
                error = new CalibrationItemException(TunableCalItem.Name, CalibrationItemException.ErrorType.FixedItemError);
                error.AddInternalMessage(errorMsg);

                InvalidateFixedCalItem();
            }


            return fixedItemUpdated;
        }


        /// <summary>
        /// Invalidates the fixed item. Make the fixed item null when an error has been detected in the fixed one
        /// </summary>
        protected override void InvalidateFixedCalItem()
        {
            Data.PropertyChanged -= FunctionDataFixedItemPropertyChanged;

            if (Data.FixedItem != null)
            {
                Data.InvalidateFixedDataValues();
            }

            Data.PropertyChanged += FunctionDataFixedItemPropertyChanged;
            NotifyPropertyChanged(nameof(HasFixedCalItemErrors));
        }

        /// <summary>
        /// Create the Predicate for the PasteCommands
        /// </summary>
        /// <returns></returns>
        protected override Func<bool> PasteCommandsCanExecute(object a)
        {
            return () => (!IsReadOnly &&
                                ClipboardHelper.GetParameterData().SourceDataFormat != "NULL" &&
                                CurrentSelection.SelectedIndexes.Any() &&
                                CurrentDisplayMode == CalibrationDisplayMode.Tune);
        }
        /// <summary>
        /// Set the display mode that we are currently in for redering
        /// </summary>
        /// <param name="displayMode">The display mode to set</param>
        protected override void SetDataDisplay(CalibrationDisplayMode displayMode)
        {
            _valueViewModelsCollection.ForEach(x => x.CurrentDisplayMode = displayMode);
        }

        #region Command Functions

        /// <summary>
        /// Create the add command and add it to the command list
        /// </summary>
        protected override void SetupAddCommand()
        {
            CalibrationCommands.AddCommand = new RelayCommand<double>(
                a => { DoArithmetic(ArithmeticActions.Add, a); },
                b => !IsReadOnly && CanManpulateData(b));
        }

        /// <summary>
        /// Create the add percentage command and add it to the command list
        /// </summary>
        protected override void SetupAddPercentageCommand()
        {
            CalibrationCommands.AddPercentCommand = new RelayCommand<double>(
                a => { if (a == 0) { return; } DoArithmetic(ArithmeticActions.AddPercentage, a); },
                b => !IsReadOnly && CanManpulateData(b));
        }

        /// <summary>
        /// Create the copy command and add it to the command list
        /// </summary>
        protected override void SetupCopyCommand()
        {
            CalibrationCommands.CopyCommand = new AsyncRelayCommand(async a => { await Copy(MultipleSelectionCopyErrorCallback, CurrentDisplayMode); }, () => CurrentSelection.SelectedIndexes.Any());
        }

        /// <summary>
        /// Create the decrement command and add it to the command list
        /// </summary>
        protected override void SetUpDecrementCommand()
        {
            CalibrationCommands.DecrementCommand = new RelayCommand<IncrementType>(incrementType =>
            {
                var incr = IncrementType.Major;

                if (!Enum.TryParse(incrementType.ToString(), true, out incr))
                {
                    Serilog.Log.Error($"Increment type {incrementType} is not valid");
                }

                var functionList = GetSelectedFunctionValues();
                StartUndoTransaction();

                foreach (var lItem in CurrentSelection.SelectedIndexes)
                {
                    double lIncrementAmount = double.NaN;

                    if (lItem.X == KeysColumnIndex && TunableCalItem.KeyColumn.CanBeModified())
                    {
                        lIncrementAmount = incr == IncrementType.Major ? TunableCalItem.KeyColumn.MajorAdjustIncrement : TunableCalItem.KeyColumn.MinorAdjustIncrement;
                    }
                    else if (TunableCalItem.ValueColumn.CanBeModified())
                    {
                        lIncrementAmount = incr == IncrementType.Major ? TunableCalItem.ValueColumn.MajorAdjustIncrement : TunableCalItem.ValueColumn.MinorAdjustIncrement;
                    }

                    if (!double.IsNaN(lIncrementAmount))
                    {
                        ICellValueViewModel lCellValue = ((ICellValueViewModel)_functionTunableValuesTable.Rows[lItem.Y][lItem.X]);

                        lCellValue.Value = ((double)lCellValue.Value - lIncrementAmount);
                    }

                }

                EndUndoTransaction();
            },
                                                                               incrementType =>
                                                                               {
                                                                                   var incr = IncrementType.Major;

                                                                                   if (!Enum.TryParse(incrementType.ToString(), true, out incr))
                                                                                   {
                                                                                       Serilog.Log.Error($"Increment type {incrementType} is not valid");
                                                                                   }

                                                                                   double lValue = incr == IncrementType.Major ? (TunableCalItem.KeyColumn ?? TunableCalItem.ValueColumn).MajorAdjustIncrement : (TunableCalItem.KeyColumn ?? TunableCalItem.ValueColumn).MinorAdjustIncrement;

                                                                                   return !((IsReadOnly ||
                                                                                   (CurrentSelection.SelectedIndexes.Any(n => n.X == KeysColumnIndex) && !TunableCalItem.KeyColumn.CanBeModified())) ||
                                                                                   (CurrentSelection.SelectedIndexes.Any(n => n.X == ValuesColumnIndex) && !TunableCalItem.ValueColumn.CanBeModified()))

                                                                                   && CanManpulateData(lValue);
                                                                               });
        }

        /// <summary>
        /// Get the currently selected elements of the function where index.Y refers to the function cells themselves
        /// </summary>
        /// <returns></returns>
        private List<ICellValueViewModel> GetSelectedFunctionValues()
        {
            var selectedCells = new List<ICellValueViewModel>();
            foreach (var index in CurrentSelection.SelectedIndexes)
            {
                selectedCells.Add((ICellValueViewModel)_functionTunableValuesTable.Rows[index.Y][index.X]);
            }

            return selectedCells;
        }

        /// <summary>
        /// Create the divide command and add it to the command list
        /// </summary>
        protected override void SetupDivideCommand()
        {
            CalibrationCommands.DivideCommand = new RelayCommand<double>(
                c => { if (c == 0) { return; } DoArithmetic(ArithmeticActions.Divide, c); },
                b => !((IsReadOnly ||
                (CurrentSelection.SelectedIndexes.Any(n => n.X == KeysColumnIndex) && !TunableCalItem.KeyColumn.CanBeModified())) ||
                (CurrentSelection.SelectedIndexes.Any(n => n.X == ValuesColumnIndex) && !TunableCalItem.ValueColumn.CanBeModified()))

                && CanManpulateData(b));
        }

        /// <summary>
        /// Create the increment command and add it to the command list
        /// </summary>
        protected override void SetUpIncrementCommand()
        {
            CalibrationCommands.IncrementCommand = new RelayCommand<IncrementType>(incrementType =>
            {
                var incr = IncrementType.Major;

                if (!Enum.TryParse(incrementType.ToString(), true, out incr))
                {
                    Serilog.Log.Error($"Increment type {incrementType} is not valid");
                }

                var functionList = GetSelectedFunctionValues();
                StartUndoTransaction();

                foreach (var lItem in CurrentSelection.SelectedIndexes)
                {
                    double lIncrementAmount = double.NaN;

                    if (lItem.X == KeysColumnIndex && TunableCalItem.KeyColumn.CanBeModified())
                    {
                        lIncrementAmount = incr == IncrementType.Major ? TunableCalItem.KeyColumn.MajorAdjustIncrement : TunableCalItem.KeyColumn.MinorAdjustIncrement;
                    }
                    else if (TunableCalItem.ValueColumn.CanBeModified())
                    {
                        lIncrementAmount = incr == IncrementType.Major ? TunableCalItem.ValueColumn.MajorAdjustIncrement : TunableCalItem.ValueColumn.MinorAdjustIncrement;
                    }

                    if (!double.IsNaN(lIncrementAmount))
                    {
                        ICellValueViewModel lCellValue = ((ICellValueViewModel)_functionTunableValuesTable.Rows[lItem.Y][lItem.X]);

                        lCellValue.Value = ((double)lCellValue.Value + lIncrementAmount);
                    }
                }

                EndUndoTransaction();
            },
                                                                               incrementType =>
                                                                               {
                                                                                   var incr = IncrementType.Major;

                                                                                   if (!Enum.TryParse(incrementType.ToString(), true, out incr))
                                                                                   {
                                                                                       Serilog.Log.Error($"Increment type {incrementType} is not valid");
                                                                                   }

                                                                                   double lValue = incr == IncrementType.Major ? (TunableCalItem.KeyColumn ?? TunableCalItem.ValueColumn).MajorAdjustIncrement : (TunableCalItem.KeyColumn ?? TunableCalItem.ValueColumn).MinorAdjustIncrement;

                                                                                   return !((IsReadOnly ||
                                                                                   (CurrentSelection.SelectedIndexes.Any(n => n.X == KeysColumnIndex) && !TunableCalItem.KeyColumn.CanBeModified())) ||
                                                                                   (CurrentSelection.SelectedIndexes.Any(n => n.X == ValuesColumnIndex) && !TunableCalItem.ValueColumn.CanBeModified()))

                                                                                   && CanManpulateData(lValue);
                                                                               });
        }

        /// <summary>
        /// Create the multiply command and add it to the command list
        /// </summary>
        protected override void SetupMultiplyCommand()
        {
            CalibrationCommands.MultiplyCommand = new RelayCommand<double>(
                a => { DoArithmetic(ArithmeticActions.Multiply, a); },
                b => !((IsReadOnly ||
                (CurrentSelection.SelectedIndexes.Any(n => n.X == KeysColumnIndex) && !TunableCalItem.KeyColumn.CanBeModified())) ||
                (CurrentSelection.SelectedIndexes.Any(n => n.X == ValuesColumnIndex) && !TunableCalItem.ValueColumn.CanBeModified()))

                && CanManpulateData(b));
        }

        /// <summary>
        /// Create the restore fixed values command and add it to the command list
        /// </summary>
        protected override void SetupRestoreFixedValuesCommand()
        {
            CalibrationCommands.RestoreFixedValuesCommand =
                new RelayCommand<bool>(
                    restoreAllValues => { RestoreFixedValues(restoreAllValues); },
                    restoreAllValues =>
                    {
                        if (FixedCalItem == null)
                        {
                            return false;
                        }
                        bool lValues;

                        if (restoreAllValues)
                        {
                            lValues = _valueViewModelsCollection.Any(f => f.IsModified);
                        }
                        else
                        {
                            lValues = GetSelectedFunctionValues().Any(f => f.IsModified);
                        }

                        return !HasFixedCalItemErrors
                               && lValues
                               && CurrentDisplayMode == CalibrationDisplayMode.Tune;
                    });
        }

        /// <summary>
        /// Create the set value command and add it to the command list
        /// </summary>
        protected override void SetupSetValueCommand()
        {
            CalibrationCommands.SetValueCommand = new RelayCommand<double>(
                a => { DoArithmetic(ArithmeticActions.SetValue, a); },
                b => !IsReadOnly
                     && CurrentDisplayMode == CalibrationDisplayMode.Tune
                     && CurrentSelection.SelectedIndexes.Count() > 0);
        }

        /// <summary>
        /// Create the subtract command and add it to the command list
        /// </summary>
        protected override void SetupSubtractCommand()
        {
            CalibrationCommands.SubtractCommand = new RelayCommand<double>(
                a => { DoArithmetic(ArithmeticActions.Subtract, a); },
                b => !IsReadOnly && CanManpulateData(b));
        }

        /// <summary>
        /// Create the subtract percentage command and add it to the command list
        /// </summary>
        protected override void SetupSubtractPercentageCommand()
        {
            CalibrationCommands.SubtractPercentCommand = new RelayCommand<double>(
                a => { if (a == 0) { return; } DoArithmetic(ArithmeticActions.SubtractPercentage, a); },
                b => !IsReadOnly && CanManpulateData(b));
        }

        #endregion Command Functions

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Kill the bindings
                    Data.PropertyChanged -= FunctionDataFixedItemPropertyChanged;

                    if (TunableCalItem.KeyColumn != null)
                    {
                        TunableCalItem.KeyColumn.PropertyChanged -= HandleColumnPropertyChanged;
                    }

                    if (TunableCalItem.ValueColumn != null)
                    {
                        TunableCalItem.ValueColumn.PropertyChanged -= HandleColumnPropertyChanged;
                    }

                    DeselectAllEvent = null;
                }
            }

            _disposed = true;
            base.Dispose(disposing);
        }

        #endregion Methods
    }
}
