/*
 * Backs a dialog for choosing one PID: the OK command raises PidSelected with the current
 * selection and is enabled only while a PID is selected.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using DataAcquisition.Interfaces;
using WindowsCommon;
using Ixravo.PowerCal.ViewModels;

namespace DataAcquisition.Controls.ViewModels
{
    public class PidSelectorDialogViewModel : NotifyingBase
    {
        public event EventHandler<IPid> PidSelected;

        string _sCaption;
        public string Caption { get { return _sCaption; } set { if (_sCaption != value) { _sCaption = value; OnPropertyChanged("Caption"); } } }

        IEnumerable<IPid> _pidItemsSource;
        public IEnumerable<IPid> PidItemsSource { get { return _pidItemsSource; } set { if (_pidItemsSource != value) { _pidItemsSource = value; OnPropertyChanged("PidItemsSource"); } } }

        IPid _selectedPid;
        public IPid SelectedPid { get { return _selectedPid; } set { if (_selectedPid != value) { _selectedPid = value; OnPropertyChanged("SelectedPid"); } } }

        public ICommand OkClickedCommand { get; private set; }
        public PidSelectorDialogViewModel()
        {
            // Assigned through the field, so no Caption change notification fires during
            // construction.
            _sCaption = "Select a PID";
            // The second lambda is the can-execute check, so OK stays disabled until SelectedPid
            // is non-null; listeners receive this view model as sender.
            OkClickedCommand = new RelayCommand((_) => { PidSelected?.Invoke(this, SelectedPid); }, _ => SelectedPid != null);
        }
    }
}
