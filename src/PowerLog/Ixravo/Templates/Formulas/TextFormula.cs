/*
 * Keeps a physical and an inverse formula as lowercase text, both "x" by default; the setters also
 * turn "e+" into "e", so "1.5E+3*X" is stored as "1.5e3*x".
 */
namespace Ixravo.Templates.Formulas
{
    [System.Serializable()]
    public class TextFormula : IFormula
    {
        public TextFormula()
        {
            _PhysicalFormula = "x";
            _InverseFormula = "x";
        }

        private string _PhysicalFormula;
        private string _InverseFormula;
        public string PhysicalFormula
        {
            get { return _PhysicalFormula.ToLower(); }
            set { _PhysicalFormula = value.ToLower().Replace("e+", "e"); }
        }
        public string InverseFormula
        {
            get { return _InverseFormula.ToLower(); }
            set { _InverseFormula = value.ToLower().Replace("e+", "e"); }
        }
    }
}
