/*
 * Holds a named block of doubles, sized rows by columns, and writes it onto a tune item view
 * model. A caller fills the matrix through Values, then passes a view model to the interface
 * ApplyChange, which picks the scalar, function or map overload by runtime type. Each overload
 * first checks that the item can be modified and that its shape matches the matrix. It then
 * switches the view model into Tune display mode for the write and restores the previous mode in a
 * finally block.
 */
using PowerCal.Model.Enums;
using PowerCal.Tunes.Interfaces;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.Functions;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Maps;
using Ixravo.PowerCal.ViewModels.Scalars;
using Ixravo.UI.Utils.Extensions;

namespace PowerCal.Tunes.Legacy
{
    public partial class CmrTuneDataOverlay :
        ITuneItemModifier
    {
        /// <summary>
        /// Storage for the values to apply; its size is set once by the constructor, so RowCount
        /// and ColumnCount always match its dimensions.
        /// </summary>
        private double[,] _valueMatrix;

        public CmrTuneDataOverlay(string psParamName, int piRowCount, int piColumnCount)
        {
            ParamName = psParamName;
            RowCount = piRowCount;
            ColumnCount = piColumnCount;
            // A negative row or column count makes this allocation throw.
            _valueMatrix = new double[RowCount, ColumnCount];
        }

        public string ParamName { get; set; }

        public int RowCount { get; private set; }

        public int ColumnCount { get; private set; }

        /// <summary>
        /// Returns the live array rather than a copy, so a caller's writes into it change what
        /// ApplyChange later applies.
        /// </summary>
        public double[,] Values
        { 
            get
            {
                return _valueMatrix;
            }
        }


        #region ITuneItemModifier Members

        /// <summary>
        /// The parameter name serves as both the id and the display name.
        /// </summary>
        public string CalItemId
        {
            get
            {
                return ParamName;
            }
        }

        public string CalItemDisplayName
        {
            get
            {
                return ParamName;
            }
        }

        public ModificationSaveType SaveType
        {
            get
            {
                return ModificationSaveType.ImmediateTableWrite;
            }
        }

        public bool SupportsModificationTypes
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// A view model matching none of these types is ignored without error. The function type is
        /// tested before the map type, so an object matching both goes to the function overload.
        /// </summary>
        public void ApplyChange(IBaseTuneItemViewModel calibrationItem)
        {
            if (calibrationItem is ScalarTuneItemViewModel)
            {
                ApplyChange((ScalarTuneItemViewModel)calibrationItem);
            }
            else if (calibrationItem is FunctionTuneItemViewModelEx)
            {
                ApplyChange((FunctionTuneItemViewModelEx)calibrationItem);
            }
            else if (calibrationItem is MapTuneItemViewModel)
            {
                ApplyChange((MapTuneItemViewModel)calibrationItem);
            }
        }
        #endregion

        public void ApplyChange(ScalarTuneItemViewModel calibrationItem)
        {
            if (!ValidateCanApplyChange(calibrationItem)) return;

            // we don't want to override the users display mode choice
            CalibrationDisplayMode mode = calibrationItem.CurrentDisplayMode;
            calibrationItem.CurrentDisplayMode = CalibrationDisplayMode.Tune;
            try
            {
                // Validation has already required a 1 by 1 matrix, so this single cell is the
                // whole value.
                calibrationItem.Value = _valueMatrix[0, 0];
            }
            finally
            {
                calibrationItem.CurrentDisplayMode = mode;
            }
        }

        public void ApplyChange(FunctionTuneItemViewModelEx calibrationItem)
        {
            if (!ValidateCanApplyChange(calibrationItem)) return;

            // we don't want to override the users display mode choice
            CalibrationDisplayMode mode = calibrationItem.CurrentDisplayMode;
            calibrationItem.CurrentDisplayMode = CalibrationDisplayMode.Tune;

            // we might be doing something dumb like applying 1D values
            // to a 2D function so lets not be too strict about that
            double[] k = new double[RowCount];
            double[] v = new double[RowCount];
            // Column 0 holds values and column 1, when present, holds keys; for example rows
            // {10,1},{20,2},{30,3} give keys 1,2,3 and values 10,20,30.
            for (int r = 0; r < RowCount; r++)
            {
                if (ColumnCount == 2)
                {
                    k[r] = _valueMatrix[r, 1];
                    v[r] = _valueMatrix[r, 0];
                }
                else
                {
                    v[r] = _valueMatrix[r, 0];
                }
            }

            // Keys and values are written inside one undo transaction, and the finally block
            // always ends it and restores the display mode, even if a write throws.
            calibrationItem.StartUndoTransaction();
            try
            {
                // Keys are written only when the item has a key column and the matrix has two
                // columns, a pairing validation already requires.
                if (calibrationItem.TunableCalItem.KeyColumn != null && ColumnCount == 2)
                {
                    for (int i = 0; i < RowCount; i++)
                    {
                        calibrationItem.TunableCalItem.KeyColumn[i] = k[i];
                    }
                }
                for (int i = 0; i < RowCount; i++)
                {
                    calibrationItem.TunableCalItem.ValueColumn[i] = v[i];
                }
            }
            finally
            {
                calibrationItem.EndUndoTransaction();
                calibrationItem.CurrentDisplayMode = mode;
            }
        }

        public void ApplyChange(MapTuneItemViewModel calibrationItem)
        {
            if (!ValidateCanApplyChange(calibrationItem)) return;

            // we don't want to override the users display mode choice
            CalibrationDisplayMode mode = calibrationItem.CurrentDisplayMode;
            calibrationItem.CurrentDisplayMode = CalibrationDisplayMode.Tune;

            // Updates are suppressed while cells change one at a time, then resumed in the finally
            // block.
            calibrationItem.SuppressUpdates();
            try
            {
                // the matrix is laid out as the calibration item, whose row each cell knows
                foreach (var cell in calibrationItem.Values.Enumerate<MapValueViewModel>())
                {
                    // The old value is recorded for undo before the cell is overwritten; the exact
                    // shape check lets each cell's Row and Column index the matrix directly.
                    calibrationItem.AddUndoRedoActions(cell, cell.CurrentValue, _valueMatrix[cell.Row, cell.Column]);
                    cell.CurrentValue = _valueMatrix[cell.Row, cell.Column];
                }
            }
            finally
            {
                calibrationItem.Unsuppress();
                calibrationItem.CurrentDisplayMode = mode;
            }
        }

        private bool ValidateCanApplyChange(ScalarTuneItemViewModel calibrationItem)
        {
            // Only a 1 by 1 matrix fits a scalar, and the item must also allow modification.
            if (RowCount == 1 && ColumnCount == 1 &&
                calibrationItem.TunableCalItem.CanBeModified())
            {
                return true;
            }

            return false;
        }

        private bool ValidateCanApplyChange(FunctionTuneItemViewModelEx calibrationItem)
        {
            Calibrations.CalibrationItems.Function f = calibrationItem.TunableCalItem;

            // The function must have exactly RowCount entries, and a two-column matrix is accepted
            // only with a key column, a one-column matrix only without one; for example a 5 by 1
            // matrix fits a 5-entry function that has no keys.
            if (calibrationItem.TunableCalItem.Count == RowCount)
            {
                if ((f.CanBeModified() && f.KeyColumn != null && ColumnCount == 2) ||
                    (f.CanBeModified() && f.KeyColumn == null && ColumnCount == 1))
                {
                    return true;
                }
            }

            return false;
        }

        private bool ValidateCanApplyChange(MapTuneItemViewModel calibrationItem)
        {
            Calibrations.CalibrationItems.Map m =
                (Calibrations.CalibrationItems.Map)calibrationItem.TunableCalItem;

            // The map must match the matrix exactly in both rows and columns.
            if (m.CanBeModified() && m.RowCount == RowCount && m.ColumnCount == ColumnCount)
            {
                return true;
            }

            return false;
        }

    }
}
