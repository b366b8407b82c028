namespace Devices.Common.Interfaces
{
    /// <summary>
    /// A control unit of the vehicle, as the device reports it.
    /// </summary>
    public interface IControlUnitInfo
    {
        string Protocol { get; }

        /// <summary>The calibration id of the tune written to it, where the device reports one.</summary>
        string TunedCalId => null;
    }
}
