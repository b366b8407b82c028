using Calibrations.Exceptions;
using Calibrations.Images;
using Calibrations.Interfaces;
using Calibrations.Properties;
using PowerCal.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using UnitConversion.Interfaces;

namespace Calibrations.CalibrationItems
{
	[Serializable]
	public class Scalar : BaseCalItem, IScalarItem
	{
		private double _Value;

		public Scalar()
			: base()
		{
			_Value = 0;
			ValueDisplayOptions = new List<ScalarDisplayValue>();
			EditorType = ScalarEditorType.Text;
		}

		protected Scalar(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// These keys must match the names written in GetObjectData, or deserialization throws.
			_Value = info.GetDouble("Value");
			ValueDisplayOptions = (List<ScalarDisplayValue>)info.GetValue("ValueDisplayOptions", typeof(List<ScalarDisplayValue>));
			EditorType = (ScalarEditorType)info.GetValue("EditorType", typeof(ScalarEditorType));
		}


		public double Value
		{
			get { return _Value; }
			set { _Value = value; }
		}

		public List<ScalarDisplayValue> ValueDisplayOptions { get; private set; }

		public string Group { get { return GetGroup(Groups); } } 

		/// <summary>
		/// Follows only the first group down its Child chain and returns the deepest name, e.g. A →
		/// B → C gives "C". With no groups it returns an empty string.
		/// </summary>
		private string GetGroup(ICollection<CalGroup> groups)
		{
			var group = groups.FirstOrDefault();
			if(group != null && group.Child != null)
			{
				return GetGroupHelper(group.Child);
			}
			return group?.Name ?? "";
		}

		private string GetGroupHelper(CalGroup group)
		{
			if (group.Child == null)
				return group.Name;
			else
				return GetGroupHelper(group.Child);
		}


		/// <summary>
		/// Returns the scalar value.
		/// </summary>
		/// <returns></returns>
		public override object GetValue()
		{
			return Value;
		}

		[Serializable]
		public struct ScalarDisplayValue
		{
			public ScalarDisplayValue(double value, string label)
			{
				Value = value;
				// A blank label falls back to the number's text, e.g. 2.5 gives "2.5".
				if (string.IsNullOrWhiteSpace(label))
				{
					Label = value.ToString();
				}
				else
				{
					Label = label;
				}
			}
			public double Value { get; }
			public string Label { get; }

		}

		public enum ScalarEditorType
		{
			Text,
			DropDown,
			OnOff,
			GlobalHefiGroup
		}

		public ScalarEditorType EditorType { get; set; }

		/// <summary>
		/// Converts the current scalar units to the unit specified.
		/// </summary>
		/// <param name="toUnit">The desired final unit</param>
		public override void ConvertUnits(IUnit toUnit)
		{
			MinValue = this.Units.Convert(toUnit, MinValue);
			MaxValue = this.Units.Convert(toUnit, MaxValue);
			Value = this.Units.Convert(toUnit, Value);
			// Every conversion above reads the old unit from Units, so CurrentUnit must change
			// only after MinValue, MaxValue and Value are converted. Switching it first would
			// convert them from the new unit.
			this.Units.CurrentUnit = toUnit;
		}

		/// <summary>
		/// Loads the value from the image
		/// </summary>
		/// <param name="image">Image to load from.</param>
		/// <exception cref="CalibrationItemException.ErrorType.Critical">If the file contained invalid data for this object type.</exception>
		/// <exception cref="CalibrationItemException.ErrorType.InvalidAddress">If the file contained an invalid address.</exception>
		public override void Load(ICalibrationImage image)
		{
			try
			{

				Value = image.Read(this);
				// A NaN from Read means the stored bits did not map to a number, so loading fails
				// as Critical rather than keeping NaN.
				if (double.IsNaN(Value))
				{
					var ex = new CalibrationItemException(this, CalibrationItemException.ErrorType.Critical);
					ex.AddInternalMessage("Binary value could not be converted to specified data type");
					throw ex;
				}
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
		/// Saves the Value value into the image.
		/// </summary>
		/// <param name="image">CalibrationImage where the image exists in RAM and is edited.</param>
		public override void Save(ICalibrationImage image)
		{
			try
			{
				image.Write(this);
			}
			catch (Exception ex)
			{
					// Save failures are reported as Warning, while Load failures of the same kind
					// are Unusable.
					throw new CalibrationItemException(
							this.Name,
							this,
							string.Format(Resources.SAVE_CAL_ITEM_ERROR, Name),
							ex,
							CalibrationItemException.ErrorType.Warning
							);
			}
		}

		/// <summary>
		/// This method is required by the ISerializable interface because we override variables that are already present in the parent
		/// class, otherwise this method would not be required.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Value", Value);
			info.AddValue("ValueDisplayOptions", ValueDisplayOptions);
			info.AddValue("EditorType", EditorType);
		}

		public long GetRawValue()
		{
			var converted = GetRawFileValue(Value);
			return converted;
		} 

		public override bool ValuesAreEqual(ICalibrationItem otherCalItem)
		{
			var areEqual = false;
			if(otherCalItem is Scalar otherScalar)
			{
				// Exact double comparison. A null or non-Scalar item always compares unequal.
				areEqual = Value == otherScalar.Value;
			}
			return areEqual;
		}
	}
}
