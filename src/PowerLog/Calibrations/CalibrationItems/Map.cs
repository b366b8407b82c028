using Calibrations.Exceptions;
using Calibrations.Images;
using Calibrations.Interfaces;
using Calibrations.Properties;
using PowerCal.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Xml.Linq;
using UnitConversion.Interfaces;

namespace Calibrations.CalibrationItems
{
	[Serializable]
	public class Map : BaseCalItem
	{
		private Function _columnNormalizer;
		private Function _rowNormalizer;
		private List<NormalizerDisplayValue> _rowHeaders;
		private List<NormalizerDisplayValue> _columnHeaders;

		#region Constructors
		public Map()
			: base()
		{
			Values = null;
			ColumnCount = 0;
			RowCount = 0;
			Step = 0;
			_columnNormalizer = null;
			_rowNormalizer = null;
			IsRowAligned = true;
			_rowHeaders = new List<NormalizerDisplayValue>();
			_columnHeaders = new List<NormalizerDisplayValue>();
		}


		/// <summary>
		/// This is required implementation for deserialization of the object
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		protected Map(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			ColumnCount = info.GetInt32("ColumnCount");
			RowCount = info.GetInt32("RowCount");
			_columnNormalizer = (Function)info.GetValue("ColumnNormalizer", typeof(Function));
			_rowNormalizer = (Function)info.GetValue("RowNormalizer", typeof(Function));
			_columnHeaders = (List<NormalizerDisplayValue>)info.GetValue("ColumnHeaders", typeof(List <NormalizerDisplayValue>));
			_rowHeaders = (List<NormalizerDisplayValue>)info.GetValue("RowHeaders", typeof(List<NormalizerDisplayValue>));
			Step = info.GetInt32("Step");
			Values = (DataTable)info.GetValue("Values", typeof(DataTable));
			IsRowAligned = info.GetBoolean("IsRowAligned");
			RowLabel = info.GetString("RowLabel");
			ColumnLabel = info.GetString("ColumnLabel");
			Quadrant = info.GetInt32("Quadrant");
		}
		#endregion

		[Serializable]
		public struct NormalizerDisplayValue : ISerializable
		{
			public NormalizerDisplayValue(double pValue, string pText)
			{
				Value = pValue;
				Text = pText;
			}
			public NormalizerDisplayValue(string psText)
			{
				Value = double.NaN;
				Text = psText;
			}
			public NormalizerDisplayValue(SerializationInfo info, StreamingContext context)
			{
				Text = info.GetString("Text");
				Value = info.GetDouble("Value");
			}
			public double Value { get; private set; }
			public string Text { get; private set; }

			public override string ToString()
			{
				if (!string.IsNullOrWhiteSpace(Text)) { return Text; }
				return Value.ToString();
			}

			public static NormalizerDisplayValue Default
			{
				get
				{
					return new NormalizerDisplayValue(double.NaN, string.Empty);
				}
			}
			public void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				info.AddValue("Value", Value);
				info.AddValue("Text", Text);
			}

		}

		public int ColumnCount { get; set; }
		public int RowCount { get; set; }

		public Function ColumnNormalizer
		{
			get
			{
				return _columnNormalizer;
			}
			set
			{
				_columnNormalizer = value;
				_columnHeaders.Clear();
				_InterpolateColumnNormalizerValues();
			}
		}

		public Function RowNormalizer
		{
			get
			{
				return _rowNormalizer;
			}
			set
			{
				_rowNormalizer = value;
				_rowHeaders.Clear();
				_InterpolateRowNormalizerValues();
			}
		}

		public int Step { get; set; }
		public DataTable Values { get; set; }
		public bool IsRowAligned { get; set; }
		public string RowLabel { get; set; }
		public string ColumnLabel { get; set; }


		public ICollection<NormalizerDisplayValue> RowHeaders
		{
			get
			{
				if (_rowHeaders.Count == 0) { _InterpolateRowNormalizerValues(); }
				return _rowHeaders;
			}
		}
		public ICollection<NormalizerDisplayValue> ColumnHeaders
		{
			get
			{
				if (_columnHeaders.Count == 0) { _InterpolateColumnNormalizerValues(); }
				return _columnHeaders;
			}
		}

		public int Quadrant { get; set; }

		/// <summary>The values of Quadrant; BOTTOM is the bit of the bottom quadrants.</summary>
		public enum MapQuadrant { TOP_LEFT = 1, TOP_RIGHT = 2, BOTTOM = 2, BOTTOM_LEFT = 3, BOTTOM_RIGHT = 4 }

		public void InvalidateColumnHeaders()
		{
			_columnHeaders.Clear();
		}
		public void InvalidateRowHeaders()
		{
			_rowHeaders.Clear();
		}

		public override object GetValue()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Saves the Map values into the image.
		/// </summary>
		/// <param name="image">CalibrationImage where the image exists in RAM and is edited.</param>
		public override void Save(ICalibrationImage image)
		{

			try
			{
				_Save(image);
			}
			catch (Exception ex)
			{
				throw new CalibrationItemException(
						this.Name,
						this,
						string.Format(Resources.SAVE_CAL_ITEM_ERROR, Name),
						ex,
						CalibrationItemException.ErrorType.Warning
						);
			}
		}
		private void _Save(ICalibrationImage image)
		{
			if (Values == null || Values.Rows.Count != RowCount || Values.Columns.Count != ColumnCount)
			{
				return;
			}

			image.Write(this);
		}
		/// <summary>
		/// Loads the map data from the image
		/// </summary>
		/// <param name="pImage">Image to load from</param>
		/// <exception cref="CalibrationItemException.ErrorType.Critical">If the file contained invalid data for this object type.</exception>
		/// <exception cref="CalibrationItemException.ErrorType.InvalidAddress">If the file contained an invalid address.</exception>
		public override void Load(ICalibrationImage pImage)
		{
			try
			{
				_Load(pImage);
			}
			catch (CalibrationItemException)
			{
				throw; //Do not throw UnkownError for CalibrationItem Exeptions. Instead rethrow it to the user.
			}
			catch (IndexOutOfRangeException iore)
			{
				// If we try to read an invalid address, the image class wouldn't throw a CalibrationItemException, but instead a IndexOutOfRange exception
				// We don't want that, instead we want the user to know what was going on. Therefore, this catch should convert other types of exceptions
				// into Calibration Item Exceptions of their respective types so that the user knows what went wrong
				var newEx = new CalibrationItemException(null, this, iore.Message, CalibrationItemException.ErrorType.InvalidAddress);
				newEx.AddInternalMessage(iore.Message);
				throw newEx;
			}
			catch (Exception ex)
			{
				throw new CalibrationItemException(
						this.Name,
						this,
						string.Format(Resources.LOAD_CAL_ITEM_ERROR, Name),
						ex,
						CalibrationItemException.ErrorType.Unusable
						);
			}
		}

		/// <summary>
		/// Returns the address of a single cell.
		/// Does not verify that the cell is within any existing cell data.
		/// Will return a position beyond the range of the map.
		/// Arguments are based on a zero-based index
		/// </summary>
		/// <param name="rowIndex">Zero - based index for the row if the cell</param>
		/// <param name="colIndex">Zero - based index for the column of the cell</param>
		/// <returns></returns>
		public long GetCellAddress(int rowIndex, int colIndex)
		{
			string errorMessage;
			if (!VerifyCellRange(rowIndex, colIndex, out errorMessage))
			{
				throw new ArgumentOutOfRangeException(errorMessage);
			}

			long startingAddress = Address;
			if (IsRowAligned)
			{
				long newOffset = rowIndex * ColumnCount * DataSize;
				long colOffset = colIndex * DataSize;
				startingAddress = startingAddress + newOffset + Step + colOffset;
			}
			else
			{
				//Column based aligned
				long rowOffset = rowIndex * DataSize;
				long newOffset = colIndex * (RowCount * DataSize);
				startingAddress = startingAddress + newOffset + Step + rowOffset;
			}

			return startingAddress;
		}
		/// <summary>
		/// This method returns the raw value based upon the current value in the Values data in raw hex conversions.
		/// To find out the address of a cell, call GetCellAddress.
		/// </summary>
		/// <param name="rowIndex">Zero Based index of the Row.</param>
		/// <param name="colIndex">Zero Based index of the Column.</param>
		/// <returns></returns>
		public long GetRawCellValue(int rowIndex, int colIndex)
		{
			string errorMessage;
			if (!VerifyCellRange(rowIndex, colIndex, out errorMessage))
			{
				throw new ArgumentOutOfRangeException(errorMessage);
			}

			var val = Values.Rows[rowIndex][colIndex];
			return GetRawFileValue(Convert.ToDouble(val));
		}

		private bool VerifyCellRange(int rowIndex, int colIndex, out string errorMessage)
		{
			errorMessage = string.Empty;
			if (rowIndex > RowCount - 1 || rowIndex < 0)
			{
				errorMessage += string.Format("Row index must be between 0 and {0}", RowCount - 1);
			}
			if (colIndex > ColumnCount - 1 || colIndex < 0)
			{
				errorMessage += string.Format("\nColumn index must be between 0 and {0}", ColumnCount - 1);
			}

			return string.IsNullOrEmpty(errorMessage);
		}

		/// <summary>
		/// Loads the map data from the image
		/// </summary>
		/// <param name="pImage">Image to load from</param>
		/// <exception cref="CalibrationItemException.ErrorType.Critical">If the file contained invalid data for this object type.</exception>
		/// <exception cref="CalibrationItemException.ErrorType.InvalidAddress">If the file contained an invalid address.</exception>
		private void _Load(ICalibrationImage pImage)
		{

			Values = pImage.Read(this);
			foreach (DataRow row in Values.Rows)
			{
				foreach (double val in row.ItemArray)
				{
					if (double.IsNaN(val))
					{
						var newEx = new CalibrationItemException(this, CalibrationItemException.ErrorType.Critical);
						newEx.AddInternalMessage("Binary value could not be converted to specified data type");
						throw newEx;
					}
				}
			}
		}
		/// <summary>
		/// This method returns evenly distributed values between the first and last Function element.
		/// The value returned is a collection of double containing the distribution.
		/// </summary>
		/// <param name="pNormalizer">The Function normalizer that is used for interpolation</param>
		/// <param name="piElementCount">The number of elements used for interpolation</param>
		/// <returns></returns>
		private double[] InterpolateScaledValues(Function pNormalizer, int piElementCount)
		{
			var valueColumn = pNormalizer.ValueColumn as Column<double>;
			var keyColumn = pNormalizer.KeyColumn as Column<double>; //For the map, key is always the X value
			var vals = Enumerable.Repeat(double.NaN, piElementCount).ToArray();

			int uiCount = 0;

			if (piElementCount == 1)
			{
				vals[0] = valueColumn[0];
				return vals;
			}

			double maxKeyVal = double.MinValue;
			int count = valueColumn.Count;
			try
			{
				count = 0;
				for (; count < keyColumn.Count; count++)
				{
					if (double.IsNaN(keyColumn[count])) { break; }


					//stop when we see 0xFF
					ulong keyRaw = (ulong)keyColumn.Conversion.ToRaw(keyColumn.DataType, keyColumn[count]);
					ulong valueRaw = (ulong)valueColumn.Conversion.ToRaw(valueColumn.DataType, valueColumn[count]);
					if (keyRaw == Math.Pow(2, 8 * keyColumn.DataSize) - 1 && valueRaw == Math.Pow(2, 8 * valueColumn.DataSize) - 1)
					{
						break;
					}

					maxKeyVal = Math.Max(maxKeyVal, keyColumn[count]);
				}
			}
			catch (UnsupportedConversionException)
			{
			}

			//Extract number of intervals
			double increment = (maxKeyVal + 1) / ((double)piElementCount - 1d);
			count -= 1;
			vals[0] = valueColumn.Values.Min(x => x.Value);
			vals[piElementCount - 1] = valueColumn[count];
			for (int i = 1; i < piElementCount - 1; ++i)
			{
				var newKey = i * increment;
				for (; uiCount < pNormalizer.Count && newKey > keyColumn[uiCount]; ++uiCount) ;

				if (uiCount >= pNormalizer.Count)
				{
					--uiCount;
				}


				if (uiCount == 0)
				{
					if (keyColumn[uiCount] == newKey)
						vals[i] = valueColumn[uiCount]; //First Normalizer value falls exactly at interpolated interval point
					else
						vals[i] = 0.0; //First Normalizer value doesn't fall at interpolated interval, so this cell is set to 0

				}
				else
				{
					//Calculate an interpolated value
					var val = ((keyColumn[uiCount] - newKey) / (keyColumn[uiCount] - keyColumn[uiCount - 1]));
					if (double.IsInfinity(val))
					{
						val = 0;
					}

					vals[i] = valueColumn[uiCount] - ((valueColumn[uiCount] - valueColumn[uiCount - 1]) * val);
				}
			}

			return vals;
		}

		/// <summary>
		/// This method is used to determine normalizer values that are based upon values rather than evenly distributed indexes.
		/// </summary>
		/// <param name="normalizer">The Function normalizer that is used for interpolation</param>
		/// <param name="elementCount">The number of elements used for interpolation for this normalizer.</param>
		/// <returns></returns>
		private double[] InterpolateIndexBasedValues(Function normalizer, int elementCount)
		{
			if (normalizer.KeyColumn.Count != normalizer.ValueColumn.Count)
			{
				var ex = new CalibrationItemException(this, CalibrationItemException.ErrorType.Critical);
				ex.AddInternalMessage("Normalizer has mismatched column sizes " + normalizer.Name);
				throw ex;
			}

			var keys = normalizer.KeyColumn as Column<double>;
			var values = normalizer.ValueColumn as Column<double>;
			double[] Headers = new double[elementCount];

			int minKeyVal = int.MaxValue;
			int[] keyArray = new int[keys.Count];
			for (int index = 0; index < keys.Count; ++index)
			{
				if (double.IsNaN(keys[index]) || double.IsNaN(values[index]))
				{
					var ex = new CalibrationItemException(this, CalibrationItemException.ErrorType.Critical);
					ex.AddInternalMessage("Normalizer does not contain valid values " + normalizer.Name);
					throw ex;
				}

				keyArray[index] = Convert.ToInt32(keys[index]);
				minKeyVal = Math.Min(keyArray[index], minKeyVal);
			}

			//find the first non-repeat
			int start = 0;
			for (; start < keyArray.Length - 1; start++)
			{
				if (keyArray[start] != keyArray[start + 1])
				{
					break;
				}
			}

			//find the last non-repeat
			int end = keyArray.Length - 1;
			for (; end > 0; --end)
			{
				if (keyArray[end] != keyArray[end - 1])
				{
					break;
				}
			}

			//set start and end correctly
			if (start > end)
			{
				int temp = start;
				start = end;
				end = temp;
			}


			if (minKeyVal != 0)
			{
				//Rebase the keys so that the lowest key value is zero.
				for (var index = 0; index < keyArray.Length; index++)
				{

					keyArray[index] = keyArray[index] - minKeyVal;
				}
			}
			int incr = 1;

			//this iterates through the keys in 1-stride increments regardless of whether they are linear spans or 
			//cross from positive to negative.
			if (keyArray[start] > keyArray[end])
			{
				incr = -1;
				int temp = start;
				start = end;
				end = temp;
			}

			Headers[keyArray[start]] = values[start];
			int lastIndex = -1;
			for (int index = start; index != end; index += incr)
			{

				//We want this method to be independent of whether the keys are increasing or decreasing, so the increment is scaled
				//according to the range and the initial value.
				double scaledIncrement = (values[index + incr] - values[index]) /
					(keyArray[index + incr] - keyArray[index]);
				int newIndex = keyArray[index] + 1;

				lastIndex = Math.Min(keyArray[index + incr], elementCount - 1);
				for (int x = newIndex; x <= lastIndex; ++x)
				{
					Headers[x] = Headers[x - 1] + scaledIncrement;
				}
			}

			for (int idx = lastIndex + 1; idx > 0 && idx < elementCount; ++idx)
			{
				Headers[idx] = Headers[idx - 1];
			}

			return Headers;
		}

		/// <summary>
		/// Updates the interpolated row normalizer values.
		/// </summary>
		private void _InterpolateRowNormalizerValues()
		{
			if (RowCount < 1) { return; }
			if (RowNormalizer == null) { return; }
			if (RowNormalizer.ValueColumn is Column<string>)
			{
				//add right away.  Don't need to interpolate using string values.
				var column = (Column<string>)RowNormalizer.ValueColumn;
				for (int index = 0; index < RowCount; index++)
				{
					_rowHeaders.Add(new NormalizerDisplayValue(column[index]));
				}
				return;
			}
			try
			{
				double[] headerValues = null;

				//Clear out rather than re-make in case this is part of a serialized map for a map file.
				//when deserializing it will be resized.
				if (_rowHeaders.Count != RowCount)
				{
					_rowHeaders.Clear();
					for (int index = 0; index < RowCount; index++)
					{
						_rowHeaders.Add(NormalizerDisplayValue.Default);
					}
				}
				else
				{
					for (int index = 0; index < RowCount; index++)
					{
						_rowHeaders[index] = NormalizerDisplayValue.Default;
					}
				}

				if (RowNormalizer.KeyColumn == null || RowNormalizer.MinEntryForIndexValue > RowNormalizer.Count)
				{
					if (RowNormalizer.KeyColumn == null)
					{
						for (int index = 0; index < RowCount; index++)
						{
							double value = 0.0;
							if (index < RowNormalizer.ValueColumn.Count)
							{
								value = (double)RowNormalizer.ValueColumn[index];
							}
							_rowHeaders[index] = new NormalizerDisplayValue(value, value.ToString(RowNormalizer.ValueColumn.DisplayFormat));
						}
					}
					else
					{
						headerValues = InterpolateScaledValues(RowNormalizer, RowCount);
						for (int line = 0; line < RowCount; line++)
						{
							_rowHeaders[line] = new NormalizerDisplayValue(
									headerValues[line],
									headerValues[line].ToString(RowNormalizer.ValueColumn.DisplayFormat)
									);
						}
					}
				}
				else
				{

					headerValues = InterpolateIndexBasedValues(RowNormalizer, RowCount);
					for (int line = 0; line < RowCount; ++line)
					{
						_rowHeaders[line] = new NormalizerDisplayValue(headerValues[line], headerValues[line].ToString(RowNormalizer.ValueColumn.DisplayFormat));
					}
				}

				//Quadrant 1 is reversed.
				if (RowNormalizer.Quadrant == 1)
				{
					_rowHeaders.Reverse();
				}
			}
			catch (Exception)
			{
				throw;
			}

		}

		/// <summary>
		/// Updates the interpolated column normalizer values.
		/// </summary>
		private void _InterpolateColumnNormalizerValues()
		{
			if (ColumnCount < 1) { return; }
			if (ColumnNormalizer == null) { return; }
			if (ColumnNormalizer.ValueColumn is Column<string>)
			{
				//add right away.  Don't need to interpolate using string values.
				var column = (Column<string>)ColumnNormalizer.ValueColumn;
				for (int index = 0; index < ColumnCount; index++)
				{
					_columnHeaders.Add(new NormalizerDisplayValue(column[index]));
				}
				return;
			}
			try
			{
				double[] headerValues = null;

				//Clear out rather than re-make in case this is part of a serialized map for a map file.
				//when deserializing it will be resized.
				if (_columnHeaders.Count != ColumnCount)
				{
					_columnHeaders.Clear();
					for (int index = 0; index < ColumnCount; index++)
					{
						_columnHeaders.Add(NormalizerDisplayValue.Default);
					}
				}
				else
				{
					for (int index = 0; index < ColumnCount; index++)
					{
						_columnHeaders[index] = NormalizerDisplayValue.Default;
					}
				}

				if (ColumnNormalizer.KeyColumn == null || ColumnNormalizer.MinEntryForIndexValue > ColumnNormalizer.Count)
				{
					if (ColumnNormalizer.KeyColumn == null)
					{
						for (int index = 0; index < ColumnCount; index++)
						{
							double value = 0.0;
							if (index < ColumnNormalizer.ValueColumn.Count)
							{
								value = (double)ColumnNormalizer.ValueColumn[index];
							}
							_columnHeaders[index] = new NormalizerDisplayValue(value, value.ToString(ColumnNormalizer.ValueColumn.DisplayFormat));
						}
					}
					else
					{
						headerValues = InterpolateScaledValues(ColumnNormalizer, ColumnCount);
						for (int line = 0; line < ColumnCount; line++)
						{
							_columnHeaders[line] = new NormalizerDisplayValue(
									headerValues[line],
									headerValues[line].ToString(ColumnNormalizer.ValueColumn.DisplayFormat)
									);
						}
					}
				}
				else
				{

					headerValues = InterpolateIndexBasedValues(ColumnNormalizer, ColumnCount);
					for (int line = 0; line < ColumnCount; ++line)
					{
						_columnHeaders[line] = new NormalizerDisplayValue(headerValues[line], headerValues[line].ToString(ColumnNormalizer.ValueColumn.DisplayFormat));
					}
				}

				//Quadrant 1 is reversed.
				if (ColumnNormalizer.Quadrant == 1)
				{
					_columnHeaders.Reverse();
				}
			}
			catch (Exception)
			{
				throw;
			}

		}

		#region Normalizer Changes

		private void HandleRowNormalizerValuesChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is Column<double>)
			{
				if ("Values" == e.PropertyName)
				{
					_InterpolateRowNormalizerValues();
				}
			}
		}

		private void HandleColumnNormalizerValuesChanged(object sender, PropertyChangedEventArgs e)
		{
			if (sender is Column<double>)
			{
				if ("Values" == e.PropertyName)
				{
					_InterpolateColumnNormalizerValues();
				}
			}
		}
		#endregion

		public override void ConvertUnits(IUnit toUnit)
		{
			this.MinValue = this.Units.Convert(toUnit, MinValue);
			this.MaxValue = this.Units.Convert(toUnit, MaxValue);

			for (int row = 0; row < RowCount; row++)
			{
				for (int col = 0; col < ColumnCount; col++)
				{

					var val = (double)(Values.Rows[row][col]);
					Values.Rows[row][col] = this.Units.Convert(toUnit, val);
				}
			}

			this.Units.CurrentUnit = toUnit;
		}

		/// <summary>
		/// This method is required by the ISerializable interface because we override variables that are already present in the parent
		/// class, otherwise this method would not be required.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("ColumnCount", ColumnCount);
			info.AddValue("RowCount", RowCount);
			info.AddValue("ColumnNormalizer", ColumnNormalizer);
			info.AddValue("RowNormalizer", RowNormalizer);
			info.AddValue("Step", Step);
			info.AddValue("Values", Values);
			info.AddValue("IsRowAligned", IsRowAligned);
			info.AddValue("RowLabel", RowLabel);
			info.AddValue("ColumnLabel", ColumnLabel);
			info.AddValue("ColumnHeaders", _columnHeaders);
			info.AddValue("RowHeaders", _rowHeaders);
			info.AddValue("Quadrant", Quadrant);
		}

		public override bool ValuesAreEqual(ICalibrationItem otherCalItem)
		{
			bool areEqual;
			if (otherCalItem is Map otherMap)
			{
				areEqual = RowCount == otherMap.RowCount && ColumnCount == otherMap.ColumnCount;
				for (int rowCount = 0; rowCount < RowCount && areEqual; ++rowCount)
				{
					for (int columnCount = 0; columnCount < ColumnCount && areEqual; ++columnCount)
					{
						areEqual = (double)Values.Rows[rowCount][columnCount] == (double)otherMap.Values.Rows[rowCount][columnCount];
					}
				}
			}
			else
			{
				areEqual = false;
			}

			return areEqual;
		}
	}
}
