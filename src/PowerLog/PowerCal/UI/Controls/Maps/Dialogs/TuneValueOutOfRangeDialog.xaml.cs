/*
 * Backs a dialog window about an out-of-range tune value that lets the user opt out of seeing it
 * again. The window is its own data context, so XAML bindings reach HideTuneValueOutOfRangeDialog
 * directly. The OK handler saves that flag to the user preference store before closing.
 */
using PowerCal.UserData;
using PowerCal.UserData.Interfaces;
using System.Windows;
using System.ComponentModel;

namespace PowerCal.UI.Controls.Maps.Dialogs
{
    /// <summary>
    /// Interaction logic for TuneValueOutOfRangeDialog.xaml
    /// </summary>
    public partial class TuneValueOutOfRangeDialog : Window, INotifyPropertyChanged
    {
        bool _HideTuneValueOutOfRangeDialog;
        public bool HideTuneValueOutOfRangeDialog
        {
            get { return _HideTuneValueOutOfRangeDialog; }
            set
            {
                _HideTuneValueOutOfRangeDialog = value;
                // Raising the change keeps bound controls in step when the flag is set from code.
                OnPropertyChanged("HideTuneValueOutOfRangeDialog");
            }
        }

        readonly IUserPreferenceStore PreferenceStore;

        public TuneValueOutOfRangeDialog()
        {
            // The flag starts false, so pressing OK without changing it saves false under the
            // preference key.
            HideTuneValueOutOfRangeDialog = false;
            PreferenceStore = new UserPreferenceStore();
            DataContext = this;
            InitializeComponent();
        }

        void OkButton_Click(object sender, RoutedEventArgs e)
        {
            PreferenceStore.SavePreference<bool>("me.HideTuneValueOutOfRangeDialog", HideTuneValueOutOfRangeDialog);
            Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


    }
}
