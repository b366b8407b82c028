using System;
using System.Linq;
using Calibrations;
using Calibrations.CalibrationItems;
using Calibrations.CalibrationItems.EventArgs;
using Calibrations.Exceptions;
using Ixravo.PowerCal.ViewModels.Commands;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.Factory;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.TuneItemDataModels;
using Ixravo.Utils.Interfaces;

namespace Ixravo.PowerCal.ViewModels.Functions
{
    /// <summary>
    /// Marked obsolete, so new references are flagged at build time. Canvas-based display takes its
    /// place.
    /// </summary>
    [Obsolete("FunctionValueViewModel is not being used anymore replaced by canvas")]
    public class FunctionValueViewModel : TuneItemValueViewModel
    {
        /// <summary>
        /// Tune and fixed rows are held separately because the two columns need not line up row for
        /// row.
        /// </summary>
        private readonly Calibrations.CalibrationItems.Column<double> TuneableValueColumn;
        private readonly Calibrations.CalibrationItems.Column<double> FixedValueColumn;
        private readonly int TuneRowIndex;
        private readonly int FixedRowIndex;

        private bool TunableValueUpdating = false;

        /// <summary>
        /// Casts the TuneMetaData to a FunctionTuneItemMetaData object.
        /// </summary>
        public FunctionTuneItemMetaData FunctionTuneMetaData
        {
            get { return TuneMetaData as FunctionTuneItemMetaData; }
        }

        /// <summary>
        /// Casts the FixedMetaData to a FunctionTuneItemMetaData object.
        /// </summary>
        public FunctionTuneItemMetaData FunctionFixedMetaData
        {
            get { return FixedMetaData as FunctionTuneItemMetaData; }
        }

        /// <summary>
        /// Creates a view model for a single row of a function's value column, taking the
        /// column and row from the tune value info and the fixed value info.
        /// </summary>
        /// <param name="valueInfo">Column and row of the tune value.</param>
        /// <param name="fixedValueInfo">Column and row of the fixed value.</param>
        public FunctionValueViewModel(TuneItemDataModels.FunctionValueInfo valueInfo, TuneItemDataModels.FunctionValueInfo fixedValueInfo)
            : base(valueInfo, fixedValueInfo)
        {
            this.TunableValueUpdating = true;
            this.TuneableValueColumn = valueInfo.Column;
            this.FixedValueColumn = fixedValueInfo.Column;
            this.TuneRowIndex = valueInfo.Row;
            this.FixedRowIndex = fixedValueInfo.Row;
            this.TunableValueUpdating = false;
        }

        //dispose managed resources supported routine
        bool _disposed = false;

        /// <summary>
        /// Records disposal first, then lets the base class release its resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _disposed = true;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Describes a single changed row of a function's value column, identified by Id.
    /// </summary>
    internal class FunctionValueUpdatedMessage
    {
        public string Id { get; set; }
        public int RowUpdated { get; set; }
        public double NewValue { get; set; }
    }
}
