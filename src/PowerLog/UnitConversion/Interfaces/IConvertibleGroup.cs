/*
 * Contract for a named group of units; the conversion core fills Members with units sharing a
 * group id.
 */
namespace UnitConversion.Interfaces
{
    public interface IConvertibleGroup
    {
        string Name { get; }
        IUnit[] Members { get; }
        IUnit Next(IUnit current);
        IUnit Previous(IUnit current);
    }
}
