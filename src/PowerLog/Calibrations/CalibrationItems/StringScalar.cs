using Calibrations.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Calibrations.Images;
using Calibrations.Interfaces;
using Calibrations.Properties;
using UnitConversion.Interfaces;

namespace Calibrations.CalibrationItems
{
	[Serializable]
	public class StringScalar : BaseCalItem, IScalarItem
	{
		private string _Value;


		/// <summary>
		/// Value for this StringScalar
		/// </summary>
		public string Value
		{
			get { return _Value; }
			set { _Value = value; }
		}

		public uint MinimumLength { get; set; }
		public uint MaximumLength { get; set; }
		public IEnumerable<char> DisallowedCharacters { get; set; }
		public ICollection<string> ValidStrings { get; set; }
		public Scalar.ScalarEditorType EditorType { get; set; }

		public string Group { get { return Groups?.FirstOrDefault()?.ToString() ?? ""; } }

		public StringScalar() : base()
		{
			_Value = string.Empty;
			EditorType = Scalar.ScalarEditorType.Text;
		}

		protected StringScalar(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			_Value = info.GetString("Value");
			MaximumLength = info.GetUInt32("MaximumLength");
			EditorType = Scalar.ScalarEditorType.Text;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Value", Value);
			info.AddValue("MaximumLength", MaximumLength);
		}

		public override void ConvertUnits(IUnit toUnit)
		{
			//Do Nothing. Strings have no units.
			return;
		}

		public override object GetValue()
		{
			return Value;
		}

		public override void Load(ICalibrationImage image)
		{
			try
			{

				Value = image.Read(this);
				if (string.IsNullOrEmpty(Value))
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

		public override void Save(ICalibrationImage image)
		{
			try
			{
				image.Write(this);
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

		public override bool ValuesAreEqual(ICalibrationItem otherCalItem)
		{
			var areEqual = false;
			if (otherCalItem is StringScalar otherScalar)
			{
				areEqual = Value == otherScalar.Value;
			}
			return areEqual;
		}

		public bool AllCharactersAreAllowed(string value)
		{
			var disallowedChars = DisallowedCharacters;
			return disallowedChars == null ? true : !disallowedChars.Any(x => value.Contains(x));
		}

		public bool StringMatchesValidStrings(string value)
		{
			var strings = ValidStrings; //Interface, so store in temp.
			return strings == null || !strings.Any() || ValidStrings.Contains(value);
		}
	}
}
