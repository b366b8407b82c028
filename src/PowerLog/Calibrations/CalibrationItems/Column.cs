using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Calibrations.CalibrationItems.EventArgs;
using Calibrations.Images;
using Calibrations.Interfaces;
using Ixravo.Math.Types;
using Ixravo.Utils;
using Ixravo.Utils.Interfaces;
using UnitConversion.Interfaces;
using INotifiablePrimitive = Ixravo.Utils.Interfaces.INotifiablePrimitive;

namespace Calibrations.CalibrationItems
{
	/// <summary>
	/// A column of values (column vector, not necessarily an actual <see cref="Column"/> of a calibration file).
	/// </summary>
	/// <typeparam name="T">The type of the values in the column.</typeparam>
	[Serializable()]
    public class Column<T> : BaseCalItem, IColumn, IEquatable<IColumn>, IColumn<T>
        where T : IEquatable<T>, IComparable<T>
	{
        private NotifiablePrimitive<T>[] _valuesList;

        public event EventHandler<ColumnValueChangedEventArgs> ValueChanged;

        public event EventHandler<PreviewColumnValueChangedEventArgs> PreviewValueChange;

		public Int32 Count { get; set; }
		public Int32 Step { get; set; }
        public String Header { get; set; }

        /// <summary>
        /// The values stored in this <see cref="Column{T}"/>. Use this to modify individual values, as the change
        /// is propagated to other parts of the program.
        /// </summary>
        public IReadOnlyList<INotifiablePrimitive<T>> Values => _valuesList;

        IEnumerable IColumn.Values => _valuesList;

		/// <summary>
		/// Gets the indexed value in this column. It can be modified directly; doing so updates the
        /// calibration.
        /// </summary>
		public T this[Int32 index]
		{
            get => (T) _valuesList[index];
			set { if( CanBeModified() ) { _valuesList[index].Value = value; } }
		}

        /// <summary>
        /// Sets the object of the indexed value in the column to the indicated value.
        /// <para>
        /// This is an alternate for <see cref="this[Int32]"/>. The other does nearly the same thing but has
        /// the advantage of preserving the data type. Use that one if you know the precise type being stored.
        /// </para>
        /// </summary>
        object IColumn.this[int index]
        {
            get => _valuesList[index].Value;
            set { if (CanBeModified()) { _valuesList[index].Value = (T) value; } }
        }

        public Column( Int32 count )
		{
			Count = count;
            _valuesList = new NotifiablePrimitive<T>[Count];
            for (int i = 0; i < Count; i++)
            {
                _valuesList[i] = new NotifiablePrimitive<T>(default(T));
                _valuesList[i].ValueChanged += HandleValueChanged;
                _valuesList[i].PreviewValueChange += HandlePreviewValueChange;
            }
        }
		
		#region Save and Load

        /// <inheritdoc />
        public override void Load( ICalibrationImage pImage )
        {
            
        }

        /// <inheritdoc />
        public override void Save( ICalibrationImage pImage )
        {
            
        }

        /// <inheritdoc />
        public override Object GetValue()
		{
			return Values;
        }

        /// <summary>
        /// Set column values.
        /// </summary>
        /// <param name="pValueArray">Values.</param>
        public void SetValues( Object[] pValueArray)
        {
            SetValues( pValueArray.Cast<T>().ToArray() );
        }

        public void SetValues( T[] pValueArray )
        {
            if( pValueArray.Length < Count )
            {
                throw new ArgumentException("Invalid array length");
            }

            if (_valuesList.Length != pValueArray.Length)
            {
                foreach (var value in _valuesList)
                {
                    value.ValueChanged -= HandleValueChanged;
                }
                _valuesList = new NotifiablePrimitive<T>[pValueArray.Length];
            }
            for (int i = 0; i < pValueArray.Length; i++)
            {
                _valuesList[i] = new NotifiablePrimitive<T>(pValueArray[i]);
                _valuesList[i].ValueChanged += HandleValueChanged;
                _valuesList[i].PreviewValueChange += HandlePreviewValueChange;
            }
        }
        #endregion

        #region Unit conversion

        public override void ConvertUnits(IUnit toUnit)
        {
            if (typeof(T) == typeof(double))
            {
                for (int i = 0; i < _valuesList.Length; i++)
                {
                    _valuesList[i].Value = (T)(object)Units.Convert(toUnit, Convert.ToDouble(_valuesList[i].Value));
                }

                Units.CurrentUnit = toUnit;
            }
        }

        #endregion

        #region IEquatable implementation and collection support

        public bool Equals(IColumn other)
        {
			return other?.Address == Address && Address != -1;
		}

        public override bool Equals(Object obj)
		{
			var column = obj as Column<T>;
			return column != null && this.Equals(column);
		}

		public override int GetHashCode()
		{
			return Address.GetHashCode();
		}
        #endregion
        #region Serializable extensions

        /// <inheritdoc />
        /// <summary>
        /// Used internally for serializing data.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData( info, context );
            info.AddValue("Count", Count);
            info.AddValue("Step", Step);
            info.AddValue("Header", Header);
            info.AddValue("Values", _valuesList, typeof(NotifiablePrimitive<T>[]));
        }

        /// <summary>
        /// Used internally for serializing data.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected Column( SerializationInfo info, StreamingContext context) : base( info, context )
        {
            Count = info.GetInt32("Count");
            Step = info.GetInt32("Step");
            Header = info.GetString("Header");
            _valuesList = (NotifiablePrimitive<T>[]) info.GetValue("Values", typeof(NotifiablePrimitive<T>[]));
        }

        [OnDeserialized]
        private void OnDeserialized( StreamingContext context )
        {
            for (int i = 0; i < Count; i++)
            {
                _valuesList[i].ValueChanged += HandleValueChanged;
                _valuesList[i].PreviewValueChange += HandlePreviewValueChange;
            }
        }

        #endregion

        public long GetRawValue(Int32 colIndex)
        {
            if (typeof(T) == typeof(double))
            {
                return GetRawFileValue(Convert.ToDouble(_valuesList[colIndex].Value));
            }
            throw new NotSupportedException("Column must be of type double to obtain raw value");
        }
        public long GetRawValue( Double pdValue )
        {
            return base.GetRawFileValue( pdValue );
        }

        public INotifiablePrimitive GetAt(int index) => _valuesList[index];

        INotifiablePrimitive<T> IColumn<T>.GetAt(int index) => _valuesList[index];

        private void HandleValueChanged(object sender, ValueChangedEventArgs e)
        {
            EventHandler<ColumnValueChangedEventArgs> valueChanged = ValueChanged;
            if (valueChanged != null)
            {
                for (int i = 0; i < _valuesList.Length; ++i)
                {
                    if (_valuesList[i] == sender)
                    {
                        // The indexer must use OnPropertyChanged, so we take care
                        // of raising that event here, but only if "watching for changes"
                        if (WatchForChanges)
                        {
                            valueChanged(this, new ColumnValueChangedEventArgs(i, e));
                        }
                        ForceNotifyPropertyChanged("Values");
                        return;
                    }
                }
            }
        }

        private void HandlePreviewValueChange(object sender, PreviewValueChangedEventArgs e)
        {
            EventHandler<PreviewColumnValueChangedEventArgs> previewValueChange = PreviewValueChange;
            PreviewColumnValueChangedEventArgs e2 = null;
            if (previewValueChange != null)
            {
                for (int i = 0; i < _valuesList.Length; ++i)
                {
                    if (_valuesList[i] == sender)
                    {
                        e2 = new PreviewColumnValueChangedEventArgs(i, e);
                        previewValueChange(this, e2);
                        break;
                    }
                }
            }
            e.CancelChange = e2?.CancelChange ?? e.CancelChange;
        }

        public Type GetValueType() => typeof(T);

        public override bool ValuesAreEqual(ICalibrationItem otherCalItem)
        {
            bool valuesEqual = false;
            if (otherCalItem is Column<T> otherColumn)
            {
                valuesEqual = Count == otherColumn.Count;
                for (int i = 0; i < Count && valuesEqual; i++)
                {
                    valuesEqual = this[i].Equals(otherColumn[i]);
                }
            }
            return valuesEqual;
        }
    }
}
