namespace PowerCal.Interfaces.Enums
{
    /// <summary>
    /// Whether the calibration servers were reached.
    /// </summary>
    public enum OnlineStatus
    {
        Offline,
        Online,

        /// <summary>
        /// The web services report a reached server as Connected; the status bar reads it as Online.
        /// </summary>
        Connected = Online
    }
}
