using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Interfaces;

namespace PowerCal.UI.ViewModels
{
    /// <summary>
    /// Holds the current parameter selection and the option generators. The visible option list is
    /// rebuilt from them.
    /// </summary>
    public class ParameterContextMenuViewModel : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// the available menu options for this parameter selection set.
        /// </summary>
        private ObservableCollection<ParameterContextMenuOption> _MenuOptions = new ObservableCollection<ParameterContextMenuOption>();
        public ObservableCollection<ParameterContextMenuOption> MenuOptions
        {
            get => _MenuOptions;
            // Replacing the collection raises a notification. RecalculateOptions clears and
            // refills whichever instance is current at that time.
            set
            {
                _MenuOptions = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// allows inserting options by type
        /// </summary>
        /// <param name="optionGenerator"></param>
        public void AddOptionGenerator(ParameterContextMenuOptionGenerator optionGenerator)
        {
            // Each added generator rebuilds every option at once.
            MenuGenerators.Add(optionGenerator);
            RecalculateOptions();
        }

        /// <summary>
        /// recalculates all option generatiors for the selection option
        /// </summary>
        public void RecalculateOptions()
        {
            // Options are rebuilt from scratch, in generator order, from whatever each generator
            // returns for the current selection.
            MenuOptions.Clear();
            foreach(var gen in MenuGenerators)
            {
                foreach(var item in gen.Invoke(SelectedParameters))
                {
                    // Poked before it is added, so its enabled state is computed against the new
                    // selection.
                    item.Poke();  //make canExecute get called for all menu items, so callbacks can determine enable status of this 
                                  // menu item

                    MenuOptions.Add(item);
                }
            }
        }

        /// <summary>
        /// called from the ui control to update th enew selection
        /// Since the parameter selection may come from differenet parameter trees into this we have to store it this way
        /// </summary>
        /// <param name="newSelection"></param>
        public void OnParameterSelectionChanged(IEnumerable<IBaseTuneItemViewModel> newSelection)
        {
            // Copied with ToList, so later changes to the caller's sequence do not reach the menu.
            // A null selection throws ArgumentNullException.
            SelectedParameters = newSelection.ToList();
            RecalculateOptions();
        }


        /// <summary>
        /// selection is manged by this class
        /// changing the selection might trigger regeneration of the options table
        /// </summary>
        internal IEnumerable<IBaseTuneItemViewModel> SelectedParameters { get; private set; } = new List<IBaseTuneItemViewModel>();
        
        /// <summary>
        /// container for the option generators
        /// </summary>
        private List<ParameterContextMenuOptionGenerator> MenuGenerators = new List<ParameterContextMenuOptionGenerator>();

        /// <summary>
        /// interactive constructor
        /// </summary>
        public ParameterContextMenuViewModel()
        {

        }

        protected void NotifyPropertyChanged([CallerMemberName] string propname = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propname));
        }

    }

}
