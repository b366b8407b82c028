namespace Ixravo.Templates.Formulas
{
    /// <summary>
    /// A conversion formula between raw and physical values.
    /// </summary>
    public interface IFormula
    {
    }
}
