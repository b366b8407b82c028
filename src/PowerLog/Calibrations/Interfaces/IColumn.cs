/*
 * Declares a column of calibration values: an indexed collection with a settable count, step and
 * header, per-element notifiable wrappers, and preview and changed events that carry the element
 * index. IColumn<T> restates the indexer, Values, GetAt and SetValues for an element type that is
 * equatable and comparable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Calibrations.CalibrationItems.EventArgs;
using Ixravo.Utils.Interfaces;

namespace Calibrations.Interfaces
{
    public interface IColumn : ICalibrationItem, IEquatable<IColumn>
    {
        int Count { get; set; }
        int Step { get; set; }
        string Header { get; set; }
        object this[int index] { get; set; }
        IEnumerable Values { get; }
        INotifiablePrimitive GetAt(int piIndex);
        void SetValues(object[] pValueArray);
        Type GetValueType();
        bool ValuesAreEqual(ICalibrationItem otherCalItem);
        event EventHandler<ColumnValueChangedEventArgs> ValueChanged;
        event EventHandler<PreviewColumnValueChangedEventArgs> PreviewValueChange;
    }

    public interface IColumn<T> : IColumn where T : IEquatable<T>, IComparable<T>
    {
        /// <summary>
        /// New hides the object-typed indexer, so callers holding only IColumn still get object
        /// values.
        /// </summary>
        new T this[int index] { get; set; }
        new IReadOnlyList<INotifiablePrimitive<T>> Values { get; }
        INotifiablePrimitive<T> GetAt(int index);
        void SetValues(T[] pValueArray);
    }
}
