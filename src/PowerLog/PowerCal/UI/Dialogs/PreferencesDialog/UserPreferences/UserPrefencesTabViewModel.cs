/*
 * Preferences tab that holds a collection of heat map preference items. Its validation flag is a
 * view over the items, true only when all of them are active, and setting it assigns every item.
 * IsValid starts true and can only be changed inside this class.
 */
using PowerCal.UI.Dialogs.PreferencesDialog.InputInjectionActions;
using System.ComponentModel;
using System.Linq;

namespace PowerCal.UI.Dialogs.PreferencesDialog.UserPreferences
{
    public class UserPrefencesTabViewModel : IPreferenceTabItem, INotifyPropertyChanged
    {
        private bool _bIsValid;
        public string Title { get; set; }

        public UserPrefencesTabViewModel()
        {
            HeatMappingItems = new System.Collections.ObjectModel.ObservableCollection<HeatMappingPreferencesViewModel>();
            IsValid = true;
        }

        public System.Collections.ObjectModel.ObservableCollection<HeatMappingPreferencesViewModel> HeatMappingItems { get; }

        public bool IsValidationActive
        {
            // All returns true for an empty collection, so a tab without items reports validation
            // as active.
            get { return HeatMappingItems.All((x) => x.IsValidationActive); }
            // The Select runs lazily; ToList forces it so the assignment reaches every item.
            set { HeatMappingItems.Select((x) => x.IsValidationActive = value).ToList(); }
        }
        public bool IsValid
        {
            get { return _bIsValid; }
            // Private setter: only this class can change validity, and it raises a notification
            // only on a real change.
            private set
            {
                if (_bIsValid != value)
                {
                    _bIsValid = value;
                    NotifyPropertyChanged(nameof(IsValid));
                }
            }
        }

        private void NotifyPropertyChanged(string psProperty)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(psProperty));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
