using Microsoft.Toolkit.Mvvm.ComponentModel;
using PowerCal.Interfaces.Enums;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Ixravo.PowerCal.ViewModels.StatusBar
{
    public class StatusBarViewModel : ObservableRecipient
    {
        #region Properties

        /// <summary>
        /// Gets the status to show
        /// </summary>
        string _currentStatus;
        public string CurrentStatus
        {
            get { return _currentStatus; }
            set { this.SetProperty(ref _currentStatus, value); }
        }

        /// <summary>
        /// Gets the collection of status bar items
        /// </summary>
        public ObservableCollection<object> StatusItems { get; private set; }

        /// <summary>
        /// Gets a collection containing static items that need to be shown.
        /// </summary>
        public ObservableCollection<object> StaticItems { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusBarViewModel"/> class.
        /// </summary>
        public StatusBarViewModel()
        {
            StatusItems = new ObservableCollection<object>();
            StaticItems = new ObservableCollection<object>();
            // The singleton holds this handler, which keeps this view model reachable. Subscribing
            // before the default assignment lets the handler set CurrentStatus at once.
            OnlineStatusItem.Instance.PropertyChanged += OnlineStausItem_PropertyChanged;

            // default to offline
            OnlineStatusItem.Instance.OnlineStatus = OnlineStatus.Offline;
        }

        void OnlineStausItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This literal must match the name passed to RaisePropertyChanged, or status changes
            // go unseen.
            if (e.PropertyName == "OnlineStatus")
            {
                if (OnlineStatusItem.Instance.OnlineStatus == OnlineStatus.Online)
                {
                    CurrentStatus = "Online";
                    // Going online clears the tooltip, while going offline keeps whatever tooltip
                    // was set.
                    OnlineStatusItem.Instance.ToolTipMessage = null;
                }
                else if (OnlineStatusItem.Instance.OnlineStatus == OnlineStatus.Offline)
                {
                    CurrentStatus = "Offline";
                }
            }
        }

        #endregion
    }
}
