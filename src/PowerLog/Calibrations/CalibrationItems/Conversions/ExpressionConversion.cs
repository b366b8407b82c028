/*
 * Converts between raw and physical values with two text formulas in x. The primary formula maps
 * raw to physical, and the inverse maps physical back to raw. A raw result is checked against the
 * range of the target numeric type, then rounded to a whole number unless that type is float or
 * double.
 */
using Calibrations.Exceptions;
using Calibrations.Interfaces;
using Ixravo.Math.Types;

using System;

namespace Calibrations.CalibrationItems.Conversions
{
    [Serializable]
    public class ExpressionConversion : IConversion
    {
        private readonly Expression primaryFormula;

        private readonly Expression inverseFormula;

        public ExpressionConversion(string primaryFormula, string inverseFormula)
        {
            this.primaryFormula = new Expression(primaryFormula);
            this.inverseFormula = new Expression(inverseFormula);
        }

        public static ExpressionConversion Default() { return new ExpressionConversion("x", "x"); } //Returns 1:1 linear

        public string InverseFormula
        { get { return inverseFormula?.TextExpression; } }

        public Expression Inverse => inverseFormula;

        public string PrimaryFormula
        { get { return primaryFormula?.TextExpression; } }

        public Expression Primary => primaryFormula;

        public double ToPhysical(double rawValue)
        {
            return primaryFormula.Evaluate(rawValue);
        }

        public double ToRaw(Type dataType, double physicalValue)
        {
            double rawValue = inverseFormula.Evaluate(physicalValue);

            try
            {
                // The returned bytes are discarded; only an OverflowException from this call is
                // handled, and it is rethrown as UnsupportedConversionException.
                NumericTypeConversion.GetBytesAsType(rawValue, dataType);
            }
            catch (OverflowException exc)
            {
                throw new UnsupportedConversionException("To Raw", "Error converting to raw data type value is not with-in min/max for specified type", exc);
            }

            if (dataType != typeof(float) && dataType != typeof(double))
            {
                // Math.Round's default to-even mode applies here: 2.5 becomes 2 and 3.5 becomes 4.
                rawValue = Math.Round(rawValue, 0);
            }

            return rawValue;
        }
    }
}
