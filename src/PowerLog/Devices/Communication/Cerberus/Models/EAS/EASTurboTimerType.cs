namespace Devices.Communication.Cerberus.Models.EAS
{
    /// <summary>
    /// The EASTurboTimerType type is used to specify which lot of
    /// data is used as the source of data for a turbo timer.
    /// EASTurboTimerTime is for just time based data, and EASTurboTimerEGT
    /// for just EGT based data.
    /// </summary>
    public enum EASTurboTimerType
    {
        /// <summary>
        /// Zero is the default, so an uninitialised turbo timer type reads as disabled.
        /// </summary>
        EASTurboTimerNone, // Turbo timer doesn't exist or has been disabled
        EASTurboTimerTime, // Turbo Timer uses time for data rather than EGT
        EASTurboTimerEGT  // Turbo Timer uses EGT rather than time for data
    }
}
