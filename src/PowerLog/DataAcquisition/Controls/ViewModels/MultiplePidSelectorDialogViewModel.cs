/*
 * Holds the bindable state of a dialog for choosing several PIDs: caption, the PIDs offered, the
 * current selection and an initial selection. Each setter raises a change notification only when
 * the assigned reference differs.
 */
using System.Collections.Generic;
using System.Linq;
using DataAcquisition.Interfaces;
using WindowsCommon;
using Ixravo.PowerCal.ViewModels;

namespace DataAcquisition.Controls.ViewModels
{
    public class MultiplePidSelectorDialogViewModel : NotifyingBase
    {
        string _Caption;
        public string Caption { get { return _Caption; } set { if (_Caption != value) { _Caption = value; OnPropertyChanged("Caption"); } } }

        IEnumerable<IPid> _PidItemsSource;
        public IEnumerable<IPid> PidItemsSource { get { return _PidItemsSource; } set { if (_PidItemsSource != value) { _PidItemsSource = value; OnPropertyChanged("PidItemsSource"); } } }

        IEnumerable<IPid> _SelectedPids;
        public IEnumerable<IPid> SelectedPids { get { return _SelectedPids; } set { if (_SelectedPids != value) { _SelectedPids = value; OnPropertyChanged("SelectedPids"); } } }

        public HashSet<IPid> InitialPidsToSelect { get; }

        public MultiplePidSelectorDialogViewModel(IEnumerable<IPid> initialPidSelection = null)
        {
            Caption = "Select PIDs";
            // A null argument leaves InitialPidsToSelect null rather than empty; duplicate PIDs
            // collapse in the set.
            InitialPidsToSelect = initialPidSelection?.ToHashSet();
        }
    }
}
