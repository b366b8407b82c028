/*
 * Holds one heat map preference per key: a display name and an on/off flag, both raising change
 * notifications. The key is fixed at construction, and validation starts active without raising
 * any notification.
 */
using System.ComponentModel;

namespace PowerCal.UI.Dialogs.PreferencesDialog.UserPreferences
{
    /// <summary>
    /// ViewModel for user preferences regarding a heat map
    /// </summary>
    public class HeatMappingPreferencesViewModel : INotifyPropertyChanged
    {
        private string _sName;
        private bool _isHeatMapEnabled;

        public HeatMappingPreferencesViewModel(string psPreferenceKey)
        {
            PreferenceKey = psPreferenceKey;
            IsValidationActive = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public string PreferenceKey { get; }
        public string Name
        {
            get
            {
                return _sName;
            }
            set
            {
                // Assigning an equal value raises nothing, so bindings are not refreshed
                // needlessly.
                if (_sName != value)
                {
                    _sName = value;
                    NotifyPropertyChanged(nameof(Name));
                }
            }
        }

        public bool IsHeatMapEnabled
        {
            get
            {
                return _isHeatMapEnabled;
            }
            set
            {
                if (_isHeatMapEnabled != value)
                {
                    _isHeatMapEnabled = value;
                    NotifyPropertyChanged(nameof(IsHeatMapEnabled));
                }
            }
        }

        /// <summary>
        /// Plain property with no notification; the tab view model reads and sets it for all items
        /// together.
        /// </summary>
        public bool IsValidationActive { get; set; }

        protected void NotifyPropertyChanged(string psProperty)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(psProperty));
        }
    }
}
