/*
 * Single process-wide holder of the online status and its tooltip text, exposed both as a
 * property-change source and as the status-message service. The service methods go through the
 * property setters, so each call raises PropertyChanged with the property's name, even when the
 * value is unchanged.
 */
using PowerCal.Interfaces.Enums;
using PowerCal.Interfaces.Services;
using System.ComponentModel;

namespace Ixravo.PowerCal.ViewModels.StatusBar
{
    public sealed class OnlineStatusItem : INotifyPropertyChanged, IOnlineStatusMessageService
    {
        /// <summary>
        /// Created once when the class is initialised; the private constructor leaves Instance as
        /// the only object, so all subscribers share one state.
        /// </summary>
        private static readonly OnlineStatusItem instance = new OnlineStatusItem();

        private OnlineStatusItem() { }

        public static OnlineStatusItem Instance { get { return instance; } }

        private OnlineStatus _OnlineStatus;

        public OnlineStatus OnlineStatus
        {
            get { return _OnlineStatus; }
            set
            {
                _OnlineStatus = value;
                RaisePropertyChanged("OnlineStatus");
            }
        }

        private string _ToolTipMessage;

        public string ToolTipMessage
        {
            get { return _ToolTipMessage; }
            set
            {
                _ToolTipMessage = value;
                RaisePropertyChanged("ToolTipMessage");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public void SetOnlineStatus(OnlineStatus status)
        {
            OnlineStatus = status;
        }

        public void SetToolTipMessage(string toolTipMessage)
        {
            ToolTipMessage = toolTipMessage;
        }
    }
}
