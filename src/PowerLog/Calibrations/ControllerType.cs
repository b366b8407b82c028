/*
 * Enumerates controller kinds, engine, transmission and powertrain, as values 0 to 2.
 */
namespace Calibrations
{
    public enum ControllerType
    {
        Engine = 0,
        Transmission = 1,
        Powertrain = 2
    }
}
