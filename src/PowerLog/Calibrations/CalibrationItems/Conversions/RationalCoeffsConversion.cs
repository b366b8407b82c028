/*
 * Converts with a rational function of six coefficients. ToRaw computes raw = (a·x² + b·x + c) /
 * (d·x² + e·x + f) from a physical x. ToPhysical inverts this for a raw r by solving (d·r − a)x² +
 * (e·r − b)x + (f·r − c) = 0, which is linear when that first term is zero. Default (0,1,0,0,0,1)
 * gives raw = x both ways: fA = 0, fB = −1 and fC = r, so the result is r.
 */
using Calibrations.Exceptions;
using Calibrations.Interfaces;

using System;

namespace Calibrations.CalibrationItems.Conversions
{
    [Serializable]
    public class RationalCoeffsConversion : IConversion
    {
        public static readonly RationalCoeffsConversion Default = new RationalCoeffsConversion(0, 1, 0, 0, 0, 1);
        private readonly double a;

        private readonly double b;

        private readonly double c;

        private readonly double d;

        private readonly double e;

        private readonly double f;

        public RationalCoeffsConversion(double a, double b, double c, double d, double e, double f)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
            this.e = e;
            this.f = f;
        }

        public double ToPhysical(double rawValue)
        {
            double result = double.NaN;
            try
            {
                double fA = d * rawValue - a;
                double fB = e * rawValue - b;
                double fC = f * rawValue - c;

                //See Wiki for examples (many rational coeffs are quadratic): https://en.wikipedia.org/wiki/Quadratic_formula
                if (fA != 0 && !double.IsNaN(fA) && !double.IsInfinity(fA))
                {
                    // Both roots are computed and must agree to 10 decimals. Two distinct roots
                    // throw, and so does a negative discriminant, because Sqrt then gives NaN and
                    // NaN never equals NaN.
                    double result2 = (-fB + Math.Sqrt(fB * fB - 4 * fA * fC)) / (2 * fA);

                    double result3 = (-fB - Math.Sqrt(fB * fB - 4 * fA * fC)) / (2 * fA);

                    if (Math.Round(result2, 10) != Math.Round(result3, 10))
                    {
                        throw new ApplicationException("toPhysical() conversion coefficents do not produce a singular root");
                    }

                    result = result2;
                }
                else //The formula is linear
                {
                    //See: https://en.wikipedia.org/wiki/Linear_equation#The_standard_form
                    result = -fC / fB;
                }
            }
            catch { }
            // Any exception is swallowed, so a failed conversion returns NaN; a zero fB in the
            // linear branch gives infinity or NaN without throwing.
            return result;
        }

        public double ToRaw(Type dataType, double physicalValue)
        {
            double x = physicalValue;

            double x_sq2 = x * x;

            double rawValue = (a * x_sq2 + b * x + c) / (d * x_sq2 + e * x + f);

            // Example: with default coefficients, physical 2.5 and an integer type, raw 2.5 rounds
            // to-even to 2.
            if (dataType != typeof(float) && dataType != typeof(double))
            {
                rawValue = Math.Round(rawValue, 0);
            }

            return rawValue;
        }
    }
}
