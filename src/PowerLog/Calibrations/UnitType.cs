/*
 * Enumerates two unit systems, engineering and physical, as values 0 and 1.
 */
namespace Calibrations
{
    public enum UnitType
    {
        EngineeringUnits = 0,
        PhysicalUnits = 1
    }
}
