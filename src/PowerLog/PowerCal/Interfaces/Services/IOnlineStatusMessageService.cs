using PowerCal.Interfaces.Enums;

namespace PowerCal.Interfaces.Services
{
    /// <summary>
    /// Receives whether the calibration servers were reached, and the message to show beside it.
    /// </summary>
    public interface IOnlineStatusMessageService
    {
        void SetOnlineStatus(OnlineStatus status);

        void SetToolTipMessage(string toolTipMessage);
    }
}
