namespace Devices.Common.Interfaces
{
    /// <summary>
    /// A control unit of the vehicle, as the device reports it.
    /// </summary>
    public interface IControlUnitInfo
    {
        string Protocol { get; }
    }
}
