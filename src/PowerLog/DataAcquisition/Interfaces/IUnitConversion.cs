/*
 * Builds conversion functions between units, given either as unit objects or as abbreviations, and
 * resolves abbreviations to convertible units and units to their groups.
 */
namespace DataAcquisition.Interfaces;

using System;
using DataAcquisition.DaqTransformers.Unit;

public interface IUnitConversion
{
    MeasurementSystem GlobalMeasurementSystem { get; }

    Func<TIn, TOut> GetConversion<TIn, TOut>(IUnit fromType, IUnit toType);

    Func<double, double> GetDoubleConversion(IUnit fromType, IUnit toType);

    Func<double, double> GetDoubleConversion(string fromUnitAbbreviation, string toUnitAbbreviation);

    /// <summary>
    /// Coefficient lookups mirror the conversion lookups, with the same two parameter forms.
    /// </summary>
    Func<double, double> GetDoubleCoefficient(IUnit fromType, IUnit toType);

    Func<double, double> GetDoubleCoefficient(string fromUnitAbbreviation, string toUnitAbbreviation);

    IConvertibleUnit FromUnit(string unitAbbreviation);

    IConvertibleGroup GetConvertibleGroup(IUnit unit);
}
