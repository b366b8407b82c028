/*
 * Extends IColumn with a change-watching switch, a column value changed event, property change
 * notification, and visibility. GetAt returns the value at an index as an INotifiablePrimitive.
 */
using System.ComponentModel;
using Calibrations.CalibrationItems.EventArgs;
using Calibrations.Interfaces;
using Ixravo.Utils.Interfaces;

namespace Ixravo.PowerCal.ViewModels.Interfaces
{
    public interface IColumnWrapper: IColumn
    {
        bool WatchForChanges { get; set; }
        event System.EventHandler<ColumnValueChangedEventArgs> ColumnValueChanged;
        event PropertyChangedEventHandler PropertyChanged;
        bool IsVisible { get; set; }
        INotifiablePrimitive GetAt(int index);
    }
}
