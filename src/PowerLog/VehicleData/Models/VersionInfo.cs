namespace VehicleData.Models
{
    /// <summary>
    /// The revision of the PID definition data.
    /// </summary>
    public class VersionInfo
    {
        public string REV_NAME { get; set; }
    }
}
