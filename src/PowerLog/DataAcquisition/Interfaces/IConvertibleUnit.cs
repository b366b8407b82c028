/*
 * A unit carrying four double-to-double conversions, each exposed both as a Func property and as a
 * method, plus the unit FromUnit it relates to.
 */
namespace DataAcquisition.Interfaces;

using System;

public interface IConvertibleUnit : IUnit
{
    Func<double, double> ConvertFunc { get; }

    Func<double, double> ConvertBackFunc { get; }

    Func<double, double> ConvertScaleFunc { get; }

    Func<double, double> ConvertScaleBackFunc { get; }

    IUnit FromUnit { get; }

    double Convert(double value);

    double ConvertBack(double value);

    double ConvertScale(double value);

    double ConvertScaleBack(double value);
}
