using System;
using System.Collections.Generic;
using UnitConversion.Conversion;
using UnitConversion.Interfaces;

namespace Calibrations.CalibrationItems.Units
{
	[Serializable]
	public class CalibrationUnit
	{

		/// <summary>
		/// The default unit. This unit has been verified by the Conversion Database and contains a list
		/// of convertible options.
		/// </summary>
		public IUnit DefaultUnit { get; private set; }

		/// <summary>
		/// The current unit for the object. This is a database unit like the default, except this one
		/// can be changed by the user.
		/// </summary>
		public IUnit CurrentUnit { get; internal set; }

		/// <summary>
		/// The converter responsible for taking input values and converting them to their new value.
		/// </summary>
		private UnitConversionCore Converter { get; }

		/// <summary>
		/// The list of convertible options for this Unit.
		/// </summary>
		public List<IUnit> ConvertibleOptions { get; private set; }

		/// <summary>
		/// Constructor for the CalibrationUnit. Sets the default to the default from the database.
		/// </summary>
		/// <param name="converter">The converter used for changing the values of a CalItem. </param>
		/// <param name="unitAbbreviation">Abbreviation for this unit. Used for looking up in the database.</param>
		public CalibrationUnit(UnitConversionCore converter, string unitAbbreviation)
		{
			Converter = converter;
			//Find Database Unit that is considered the 'default'. This comes straight from the database,
			//which is important as the database 'owns' this unit.
			IUnit unit = Converter.GetDatabaseUnit(unitAbbreviation);
			//Check null to avoid exceptions being thrown.
			if (unit != null)
			{
				//Grab the options for conversion, this list contains units that this one can be converted to.
				var convertibleOptions = converter.GetConvertibleOptions(unit.UnitAbbreviation);

				//We do not want convert-able items that have NULL conversion factors.
				if (convertibleOptions != null)
				{
					//Set the Candidates to the list of convertible options
					ConvertibleOptions = convertibleOptions;
					foreach (IUnit option in ConvertibleOptions)
					{
						//Look for the object that was originally loaded from the database that we can act on that object as the default.
						if (option.MeasurementSystem == unit.MeasurementSystem && string.Equals(option.UnitAbbreviation, unit.UnitAbbreviation, StringComparison.OrdinalIgnoreCase))
						{
							//Set the Default and the current to the same object
							DefaultUnit = option;
							CurrentUnit = option;
						}
					}
				}
				else  //Not considered a convertible unit, but otherwise is still valid as it is in the database.
				{
					DefaultUnit = CurrentUnit = unit;
				}
			}
		}

		/// <summary>
		/// Converts a single value from one unit to another unit.
		/// </summary>
		/// <param name="target">Target unit for the conversion.</param>
		/// <param name="value">Starting Value for the conversion.</param>
		/// <returns></returns>
		public double Convert(IUnit target, double value)
		{
			//Use the double conversion
			var conversionFunc = Converter.GetDoubleConversion(CurrentUnit, target);

			if (conversionFunc != null)
			{
				return conversionFunc(value);
			}

			return value;

		}

		/// <summary>
		/// Finds a unit that was verified by the database from the list of convertable units. Useful for setting
		/// the default unit rather than relying on external users to do this.
		/// </summary>
		/// <param name="pUnit"></param>
		/// <returns></returns>
		public IUnit FindUnit(IUnit pUnit)
		{
			if (ConvertibleOptions == null)
			{
				return null;
			}
			foreach (var validUnit in ConvertibleOptions)
			{
				if (validUnit.MeasurementSystem == pUnit.MeasurementSystem && validUnit.UnitAbbreviation == pUnit.UnitAbbreviation)
				{
					return validUnit;
				}
			}
			return null;
		}
	}
}
