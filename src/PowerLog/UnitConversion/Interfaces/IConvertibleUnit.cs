using UnitConversion.Conversion;
using UnitConversion.Unit;

namespace UnitConversion.Interfaces
{
    public interface IConvertibleUnit : IUnit
    {
        /// <summary>
        /// Set by ToConvertedUnit from GetDoubleConversion and GetDoubleCoefficient.
        /// </summary>
        System.Func<double, double> ConvertFunc { get; }
        System.Func<double, double> ConvertBackFunc { get; }
        System.Func<double, double> ConvertScaleFunc { get; }
        System.Func<double, double> ConvertScaleBackFunc { get; }

        /// <summary>
        /// The unit that incoming values are expressed in before Convert.
        /// </summary>
        IUnit FromUnit { get; }

        /// <summary>
        /// Basic conversion, typically used for normal temperatures.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        double Convert(double value);
        /// <summary>
        /// Inverse of Convert, back into FromUnit.
        /// </summary>
        double ConvertBack(double value);

        /// <summary>
        /// Scale convert, typically used for temperature differences.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        double ConvertScale(double value);
        /// <summary>
        /// Inverse of ConvertScale, back into FromUnit.
        /// </summary>
        double ConvertScaleBack(double value);
    }
}
