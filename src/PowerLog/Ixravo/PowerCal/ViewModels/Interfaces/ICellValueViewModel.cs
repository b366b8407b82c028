using Calibrations.Interfaces;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.Utils.Interfaces;
using System.ComponentModel;

namespace Ixravo.PowerCal.ViewModels.Interfaces
{
    /// <summary>
    /// This interface works like IBaseTuneItemViewModel as for
    /// a given cal item, this is what it would look like as a
    /// CELL in or FIELD in a tabular UI.
    /// </summary>
    public interface ICellValueViewModel
    {
        /// <summary>
        /// Sets a save point for the cell, clearing its dirty state.
        /// </summary>
        void SetSavePoint();

        /// <summary>
        /// Gets whether the cell has changes since the last save point.
        /// </summary>
        bool IsDirty { get; }

        /// <summary>
        /// Describes the state of the cell in terms of whether
        /// it has been modified or not in respect to at least its TunableCalItem.
        /// </summary>
        bool IsModified { get; }

        /// <summary>
        /// Gets or sets the mode in which the cell value is displayed.
        /// </summary>
        CalibrationDisplayMode CurrentDisplayMode { get; set; }

        /// <summary>
        /// The tune value of the cell.
        /// </summary>
        INotifiablePrimitive TuneValue { get; }

        /// <summary>
        /// The fixed value of the cell.
        /// </summary>
        INotifiablePrimitive FixedValue { get; }

        /// <summary>
        /// Gets a reference to the <see cref="IBaseTuneItemViewModel"/> that this cell value
        /// corresponds to logically.
        /// </summary>
        IBaseTuneItemViewModel ParentViewModel { get; }

        /// <summary>
        /// The tunable Calibration Item where the data is actually stored.
        /// </summary>
        ICalibrationItem TuneCalibrationItemRef { get; }

        /// <summary>
        /// The fixed Calibration Item where the data is actually stored.
        /// </summary>
        ICalibrationItem FixedCalibrationItemRef { get; }

        /// <summary>
        /// The difference between TuneValue and FixedValue.
        /// </summary>
        object DiffValue { get; }

        /// <summary>
        /// The string representation of the displayed value.
        /// </summary>
        string DisplayValue { get; set; }

        /// <summary>
        /// Address / index of this cell relative to the tune item container
        /// (i.e row or col in table, key or label in Function).
        /// </summary>
        long Address { get; }

        /// <summary>
        /// Convenience accessor for the value of the cell, whatever its underlying type.
        /// </summary>
        object Value { get; set; }

        /// <summary>
        /// Whether the cell is part of the current selection. It has a setter so both the view and
        /// code can change it.
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// Declared here directly because the interface does not extend INotifyPropertyChanged.
        /// Implementers raise it for changes to the properties above.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
    }
}
