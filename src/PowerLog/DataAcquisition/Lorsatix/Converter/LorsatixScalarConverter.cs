/*
 * Applies a linear scaling to raw double values and also offers the exact inverse. The constructor
 * normalizes the record first, so a missing offset counts as 0 and the multiplier and divisor are
 * always positive.
 */
using VehicleData.Models;

namespace DataAcquisition.Lorsatix.Converter
{
    public class LorsatixScalarConverter : LorsatixConverter<double, double>
    {
        protected double Offset => _converterInfo.Offset.Value;

        protected double Multiplier => _converterInfo.Multiplier.Value;

        protected double Divisor => _converterInfo.Divisor.Value;

        public LorsatixScalarConverter(ConverterInfo converterInfo) : base(converterInfo)
        {
            LorsatixConverter<double, double>.CorrectErroneousDataValues(converterInfo);
        }

        public override double GetConvertedValue(double encodedValue)
        {
            // Example: raw 100, Multiplier 2, Divisor 4 and Offset -10 give 100 * 2 / 4 - 10 = 40.
            return ((encodedValue * this.Multiplier) / this.Divisor) + this.Offset;
        }

        public double GetUnconvertedValue(double decodedValue)
        {
            // This reverses the forward formula: (40 + 10) * 4 / 2 = 100.
            return ((decodedValue - this.Offset) * this.Divisor) / this.Multiplier;
        }
    }
}
