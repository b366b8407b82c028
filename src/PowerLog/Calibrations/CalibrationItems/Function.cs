/*
 * Wraps a key column and a value column as one calibration item and re-raises their change events
 * as its own, with this function as sender. Assigning either column unhooks handlers from the old
 * column and hooks them to the new one, so events follow whichever columns are current. Load reads
 * a FunctionValues set from a calibration image and copies it into the double-typed columns after
 * rejecting NaN entries. Save writes only when the item may be modified. Address and raw-value
 * helpers index cells as fixed-size slots from a column's start address.
 */
using Calibrations.CalibrationItems.EventArgs;
using Calibrations.Exceptions;
using Calibrations.Images;
using Calibrations.Interfaces;
using System;
using System.Runtime.Serialization;
using UnitConversion.Interfaces;

namespace Calibrations.CalibrationItems
{
    [Serializable]
    public class Function : BaseCalItem, ICalibrationItem, ISearchableCalItem
    {
        /// <summary>
        /// Kept private so the property setters can move the change handlers whenever a column is
        /// replaced.
        /// </summary>
        private IColumn _keyColumn;
        private IColumn _valueColumn;

        /// <summary>
        /// Starts with no columns, so no column handlers are attached yet.
        /// </summary>
        public Function()
        { 
            Count = 0;
            IsReadOnly = false;
            KeyColumn = null;
            ValueColumn = null;
            MinEntryForIndexValue = Int32.MaxValue;
        }

        /// <summary>
        /// Deserialization constructor; each key must match the ones written in GetObjectData.
        /// Columns are assigned through the properties, so the restored columns get their handlers
        /// attached again.
        /// </summary>
        protected Function(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Count = info.GetInt32("Count");
            MinEntryForIndexValue = info.GetInt32("MinEntryForIndexValue");
            KeyColumn = (IColumn)info.GetValue("KeyColumn", typeof(IColumn));
            ValueColumn = (IColumn)info.GetValue("ValueColumn", typeof(IColumn));
            Quadrant = info.GetInt32("Quadrant");
        }

        public int Count { get; set; }

        public IColumn KeyColumn
        {
            get { return _keyColumn; }
            set
            {
                // A reference check; assigning the column already held skips the rehooking, so its
                // handlers are never attached twice.
                if (_keyColumn != value)
                {
                    // Detaching first stops the replaced column from raising this function's
                    // events.
                    RemoveColumnHandlers(_keyColumn);
                    _keyColumn = value;
                    AddColumnHandlers(_keyColumn);
                    OnPropertyChanged("KeyColumn");
                }
            }
        }

        public IColumn ValueColumn
        {
            get { return _valueColumn; }
            set
            {
                if (_valueColumn != value)
                {
                    RemoveColumnHandlers(_valueColumn);
                    _valueColumn = value;
                    AddColumnHandlers(_valueColumn);
                    OnPropertyChanged("ValueColumn");
                }
            }
        }

        public int MinEntryForIndexValue { get; set; }

        public int Quadrant { get; set; }
        public bool Is2DFunction
        {
            // True only when both columns exist and the key is not a string column; for example, a
            // Column<double> key with a value column gives true, while a Column<String> key gives
            // false.
            get { return KeyColumn != null && !(KeyColumn is Column<String>) && ValueColumn != null; }
        }

        public event EventHandler<FunctionValueChangedEventArgs> ValueChanged;

        public event EventHandler<PreviewFunctionValueChangedEventArgs> PreviewValueChange;

        private void RemoveColumnHandlers(IColumn pColumn)
        {
            if (pColumn != null)
            {
                pColumn.ValueChanged -= HandleColumnValueChanged;
                pColumn.PreviewValueChange -= HandlePreviewColumnValueChange;
            }
        }

        private void AddColumnHandlers(IColumn pColumn)
        {
            if (pColumn != null)
            {
                pColumn.ValueChanged += HandleColumnValueChanged;
                pColumn.PreviewValueChange += HandlePreviewColumnValueChange;
            }
        }

        private void HandlePreviewColumnValueChange(object sender, PreviewColumnValueChangedEventArgs e)
        {
            // The handlers are only attached to IColumn instances, so the sender cast holds.
            IColumn column = (IColumn)sender;
            NotifyPreviewFunctionValueChange(column, e);
        }

        private void HandleColumnValueChanged(object sender, ColumnValueChangedEventArgs e)
        {
            IColumn column = (IColumn) sender;
            NotifyFunctionValueChanged(column, e);
        }

        public void NotifyFunctionValueChanged(IColumn pColumn, ColumnValueChangedEventArgs pArgs)
        {
            if (ValueChanged != null)
            {
                // The column's arguments are wrapped together with the column that raised them, so
                // subscribers can tell key changes from value changes.
                ValueChanged(this, new FunctionValueChangedEventArgs(pColumn, pArgs));
            }
        }

        private void NotifyPreviewFunctionValueChange(IColumn pColumn, PreviewColumnValueChangedEventArgs pArgs)
        {
            PreviewFunctionValueChangedEventArgs newArgs = new PreviewFunctionValueChangedEventArgs(pColumn, pArgs);

            if (PreviewValueChange != null)
            {
                PreviewValueChange(this, newArgs);
            }

            // Copying the flag back hands the function subscribers' decision to the column, which
            // is how a subscriber here can veto a column change.
            pArgs.CancelChange = newArgs.CancelChange;
        }

        public override object GetValue()
        {
            throw new NotSupportedException();
        }
        
        public override void Load(ICalibrationImage pImage)
        {
            try
            {
                // The image does the reading for this function; LoadValues then applies the result
                // to the columns.
                FunctionValues values = pImage.Read(this);

                LoadValues(values);
                
            }
            catch (CalibrationItemException pEx)
            {
                // Already the expected exception type, so it is rethrown unwrapped with its stack.
                throw;
            }
            catch (IndexOutOfRangeException pEx)
            {
                // An index past the data read from the image is reported as an InvalidAddress
                // error.
                CalibrationItemException newEx = new CalibrationItemException(null, this, pEx.Message, CalibrationItemException.ErrorType.InvalidAddress);
                newEx.AddInternalMessage(pEx.Message);
                throw newEx;
            }
            catch (Exception pEx)
            {
                // Any other failure becomes an Unusable error, with the original kept as the inner
                // exception.
                throw new CalibrationItemException(Name, this, String.Format(Properties.Resources.LOAD_CAL_ITEM_ERROR, Name), pEx, CalibrationItemException.ErrorType.Unusable);
            }
        }

        private void LoadValues(FunctionValues values)
        {
            // Only double columns are filled; a string key column keeps its existing contents.
            if (ValueColumn is Column<double>)
            {
                // The whole array is checked before any cell is written, so a NaN leaves this
                // column unchanged.
                CheckConvertedValues(values.ValueColumn);

                for (int index = 0; index < values.ValueColumn.Length; index++)
                {
                    ValueColumn[index] = values.ValueColumn[index];
                }
            }

            if (KeyColumn is Column<double>)
            {
                CheckConvertedValues(values.KeyColumn);

                for (int index = 0; index < values.KeyColumn.Length; index++)
                {
                    KeyColumn[index] = values.KeyColumn[index];
                }
            }
        }

        private void CheckConvertedValues(double[] columnValues)
        {
            foreach (double value in columnValues)
            {
                if (Double.IsNaN(value))
                {
                    // A NaN means a binary value could not be converted, and it is raised as a
                    // Critical error.
                    CalibrationItemException newEx = new CalibrationItemException((ICalibrationItem)this, CalibrationItemException.ErrorType.Critical);
                    newEx.AddInternalMessage("Binary value could not be converted to specified data type");
                    throw newEx;
                }
            }
        }

        public override void Save(ICalibrationImage pImage)
        {
            try
            {
                // When the item cannot be modified, nothing is written and no error is raised.
                if(CanBeModified())
                { 
                    pImage.Write(this);
                }
            }
            catch (Exception pEx)
            {
                // Save failures are wrapped as a Warning, a lower severity than load failures.
                throw new CalibrationItemException(Name, this, String.Format(Properties.Resources.SAVE_CAL_ITEM_ERROR, Name), pEx, CalibrationItemException.ErrorType.Warning);
            }
        }

        public override void ConvertUnits(IUnit toUnit)
        {
            throw new NotSupportedException();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data goes in first, so the key set lines up with what the deserialization
            // constructor reads.
            base.GetObjectData(info, context);

            info.AddValue("Count", Count);
            info.AddValue("KeyColumn", KeyColumn);
            info.AddValue("ValueColumn", ValueColumn);
            info.AddValue("MinEntryForIndexValue", MinEntryForIndexValue);
            info.AddValue("Quadrant", Quadrant);
        }

        /// <summary>
        /// x picks the column (0 key, 1 value) and y the row. For example, a start address of 4096,
        /// DataSize 2, Step 2 and y = 3 give 4096 + (2 + 2) * 3 = 4108.
        /// </summary>
        public long GetCellAddress(int x, int y)
        {
            long cellAddress = 0;

            if (x == 0)
            {
                cellAddress = CalculateCellAddress(KeyColumn.Address, KeyColumn as Column<double>, y);
            }
            else if (x == 1)
            {
                cellAddress = CalculateCellAddress(ValueColumn.Address, ValueColumn as Column<double>, y);
            }
            else
            {
                throw new ArgumentOutOfRangeException("x", "Value of x must be between 0 and 1");
            }

            return cellAddress;
        }

        public long GetKeyRawCellValue(int rowIndex)
        {
            // Valid rows run from 0 to Count - 1; with Count 5, rowIndex 5 throws.
            if ((rowIndex < 0) || (rowIndex > KeyColumn.Count - 1))
            {
                throw new ArgumentOutOfRangeException("rowIndex", String.Format("Key column only has {0} items. Asked for index is {1}", KeyColumn.Count, rowIndex));
            }

            return GetRawColumnValue(KeyColumn, rowIndex);
        }

        public long GetValueRawCellValue(int rowIndex)
        {
            if ((rowIndex < 0) || (rowIndex > ValueColumn.Count - 1))
            {
                throw new ArgumentOutOfRangeException("rowIndex", String.Format("Value column only has {0} items. Asked for index is {1}", ValueColumn.Count, rowIndex));
            }

            return GetRawColumnValue(ValueColumn, rowIndex);
        }

        private long GetRawColumnValue(IColumn column, int rowIndex)
        {
            Column<double> col = column as Column<double>;
            // The raw value comes from Column<double>.GetRawValue for that row.
            return col.GetRawValue(rowIndex);
        }

        private long CalculateCellAddress(long startAddress, Column<double> column, int index)
        {
            // Rejects rows past the last one; a column with Count 4 accepts index 3 but not 4.
            if (index > column.Count - 1)
            {
                throw new ArgumentOutOfRangeException(String.Format("Index is {0} column only has {1} rows", index, column.Count));
            }

            long cellAddress = startAddress;

            // Each cell takes DataSize plus Step, so row n starts n such strides after the
            // column's start address.
            cellAddress += (column.DataSize + column.Step) * index;

            return cellAddress;
        }

        /// <summary>
        /// An item that is not a Function, or is null, always compares unequal; otherwise both the
        /// key and value columns must match.
        /// </summary>
        public override bool ValuesAreEqual(ICalibrationItem otherCalItem)
        {
            bool isEqual = false;

            Function otherCalFunction = otherCalItem as Function;

            if (otherCalFunction != null)
            {
                isEqual = ColumnValuesAreEqual(KeyColumn, otherCalFunction.KeyColumn) &&
                          ColumnValuesAreEqual(ValueColumn, otherCalFunction.ValueColumn);
            }

            return isEqual;
        }

        private bool ColumnValuesAreEqual(IColumn column, IColumn otherColumn)
        {
            bool isEqual;

            // Two missing columns count as equal, and one missing column makes them unequal;
            // otherwise the column makes the comparison.
            if (column == null && otherColumn == null)
            {
                isEqual = true;
            }
            else if (column == null || otherColumn == null)
            {
                isEqual = false;
            }
            else
            {
                isEqual = column.ValuesAreEqual(otherColumn);
            }

            return isEqual;
        }
    }
}
