/*
 * Event data for a selection change that comes in one of two shapes, chosen by the constructor
 * used. One shape holds a new and an optional previous tune item value, with CellValue null. The
 * other holds a single cell, with both item values null. A handler can test CellValue for null to
 * learn which shape it received. All three properties have private setters, so the data is fixed
 * once built.
 */
using Ixravo.PowerCal.ViewModels.Interfaces;

namespace Ixravo.PowerCal.ViewModels.EventArgs
{
    /// <summary>
    /// Carries either the newly and previously selected tune item values or the selected cell.
    /// </summary>
    public class NotifySelectedTuneItemCellChangeEventArgs : System.EventArgs
    {
        public TuneItemValueViewModel OldValue { get; private set; }

        public TuneItemValueViewModel NewValue { get; private set; }

        public ICellValueViewModel CellValue { get; private set; }

        /// <summary>
        /// oldValue defaults to null, so a null OldValue can mean either that there was no previous
        /// selection or that the caller omitted it.
        /// </summary>
        public NotifySelectedTuneItemCellChangeEventArgs(TuneItemValueViewModel newValue, TuneItemValueViewModel oldValue = null)
        {
            NewValue = newValue;
            OldValue = oldValue;
            CellValue = null;
        }

        public NotifySelectedTuneItemCellChangeEventArgs(ICellValueViewModel pCell)
        {
            NewValue = null;
            OldValue = null;
            CellValue = pCell;
        }
    }
}
