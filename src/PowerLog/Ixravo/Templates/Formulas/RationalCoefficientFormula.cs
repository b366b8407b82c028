/*
 * Holds six settable double coefficients, A through F, starting with B and F at 1.0 and the others
 * at 0.0.
 */
namespace Ixravo.Templates.Formulas
{
    [System.Serializable()]
    public class RationalCoefficientFormula : IFormula
    {
        public RationalCoefficientFormula()
        {
            A = 0.0;
            B = 1.0;
            C = 0.0;
            D = 0.0;
            E = 0.0;
            F = 1.0;
        }
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }
        public double D { get; set; }
        public double E { get; set; }
        public double F { get; set; }
    }
}
