/*
 * View model that exposes configuration view models as an observable collection for the selection
 * dialog to bind.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace PowerCal.UI.Dialogs.EASDialogs
{

    public class EASSelectionDialogViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<EASConfigurationDialogViewModel> EASConfigViewModels { get; set; }
        public EASSelectionDialogViewModel(IEnumerable<EASConfigurationDialogViewModel> easConfigViewModels)
        {
            // Copies the sequence, so later changes to the source don't appear; null throws.
            EASConfigViewModels = new ObservableCollection<EASConfigurationDialogViewModel>(easConfigViewModels);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
