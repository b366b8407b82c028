/*
 * Describes a unit by abbreviation, description, format string, measurement system and optional
 * convertible group.
 */
namespace DataAcquisition.Interfaces;

using DataAcquisition.DaqTransformers.Unit;

public interface IUnit
{
	string UnitAbbreviation { get; }

	string Description { get; }

	string StringFormat { get; }

	IConvertibleGroup? ConvertibleGroup { get; }

	MeasurementSystem MeasurementSystem { get; }

}
