using Calibrations.CalibrationItems;

namespace Ixravo.PowerCal.ViewModels.Functions
{
    /// <summary>
    /// Exposes a single row of a function's label column, pairing the tune label column
    /// and the fixed label column with a row index.
    /// </summary>
    public class FunctionLabel
    {
        private readonly Column<string> TuneLabelColumn;
        private readonly Column<string> FixedLabelColumn;
        private readonly int RowIndex;

        /// <summary>
        /// Gets the Current Value of the cell where the X axix index is located
        /// in the associated function parameters.
        /// </summary>
        public string CurrentValue
        {
            // Indexes the column on every read, so later edits to the column show through. The row
            // is not range-checked when the label is created.
            get { return TuneLabelColumn[RowIndex]; }
        }

        /// <summary>
        /// Gets the fixed value of the cell where the X axis index is located
        /// in the associated function parameters.
        /// </summary>
        public string FixedValue
        {
            // Reads the same row as CurrentValue, but from the fixed column.
            get { return FixedLabelColumn[RowIndex]; }
        }

        /// <summary>
        /// Creates a label for the given row of the tune and fixed label columns.
        /// </summary>
        /// <param name="tuneLabelCol">The label column of the tune.</param>
        /// <param name="fixedLabelCol">The label column of the fixed calibration.</param>
        /// <param name="row">The row index within both columns.</param>
        public FunctionLabel(Column<string> tuneLabelCol, Column<string> fixedLabelCol, int row)
        {
            this.RowIndex = row;
            this.TuneLabelColumn = tuneLabelCol;
            this.FixedLabelColumn = fixedLabelCol;
        }
    }
}
