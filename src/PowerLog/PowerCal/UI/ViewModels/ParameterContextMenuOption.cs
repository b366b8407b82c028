using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Interfaces;

namespace PowerCal.UI.ViewModels
{
    /// <summary>
    /// abstract class representing a ui ommand for the context menu in the parameter tree
    /// </summary>
    public class ParameterContextMenuOption : ViewModelBase, ICommand
    {
        /// <summary>
        /// String to display value for UI item
        /// </summary>
        private string _DisplayText;
        public string DisplayText 
        {
            get => _DisplayText;
            set
            {
                _DisplayText = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// ui can listne to this event
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// we can access the parameter tree view model container from this property
        /// normally unused
        /// </summary>
        protected readonly ParameterContextMenuViewModel Owner;

        /// <summary>
        /// The setter also tells the UI to re-query CanExecute. It skips that while inside
        /// CanExecuteOverride, where raising would make the UI call CanExecute again and recurse.
        /// </summary>
        public bool IsEnabled 
        {
            get => _IsEnabled;
            set
            {
                _IsEnabled = value;
                NotifyPropertyChanged();
                if (!IsInCanExecuteCallback)
                {
                    // this prevents the ui calling CanExecute in recursion
                    NotifyPropertyChanged("CanExecute");
                    RaiseCanExecuteChanged();
                }
            }
        }

        private bool _IsEnabled = true;

        /// <summary>
        /// container for callbacks to invoke when the receiving object in the ui should check the enable
        /// status, which can cause it to be disabled, like if nobody is selected
        /// </summary>
        private List<EventHandler> _EventHandlers = new List<EventHandler>();


        /// <summary>
        /// protected constructor
        /// </summary>
        /// <param name="owner"></param>
        protected ParameterContextMenuOption(ParameterContextMenuViewModel owner)
        {
            this.Owner = owner;
        }
        
        /// <summary>
        /// protected constructor w/ a display name
        /// </summary>
        /// <param name="displayName"></param>
        protected ParameterContextMenuOption(ParameterContextMenuViewModel owner,string displayName) : this(owner)
        {
            DisplayText = displayName;
            // Raises change notifications here too, but no ICommand handlers can be subscribed yet
            // during construction.
            IsEnabled = true;
        }


        /// <summary>
        /// Handlers subscribed through ICommand are kept in _EventHandlers, which is the list
        /// RaiseCanExecuteChanged invokes.
        /// </summary>
        event EventHandler ICommand.CanExecuteChanged
        {
            add
            {
                _EventHandlers.Add(value);
            }
            remove
            {
                // List.Remove drops only the first match, so a handler added twice needs two
                // removals.
                _EventHandlers.Remove(value);
            }
        }

        /// <summary>
        /// fot eh container that does the recalculation to make the call back, this callback can disable certain calls into
        /// CanExecute which are not needed.. 
        /// The container can just call Poke(), and all the UI controls that are in the menu will call CanExecute again, which can result in the 
        /// enable propery changing.
        /// 
        /// This is a seperate method because we have to mark it as internal since it is within the tohgether container.
        /// </summary>
        internal void Poke()
        {
            NotifyPropertyChanged("CanExecute");
            RaiseCanExecuteChanged();

        }

        /// <summary>
        /// if the inherited class changes some state that would require recalculating canExecute,
        /// then it can call this method to inform the UI controls to recalculate canExec
        /// </summary>
        protected void RaiseCanExecuteChanged()
        {
            // Iterates over a snapshot, so a handler that unsubscribes during the call does not
            // break the loop.
            foreach(var item in _EventHandlers.ToList())
            {
                item(this, new EventArgs());
            }
        }


        /// <summary>
        /// set while the ui is inside the ICommand CanExecute call
        /// </summary>
        private bool IsInCanExecuteCallback = false;
        /// <summary>
        /// Enabled by default. Subclasses decide from the owner's current selection.
        /// </summary>
        protected virtual bool CanExecuteOverride(IEnumerable<IBaseTuneItemViewModel> selectedParameters)
        {
            return true;
        }


        /// <summary>
        /// real method that implements the event handler call
        /// </summary>
        /// <param name="selectedParameters"></param>
        protected virtual void ExecuteOverride(IEnumerable<IBaseTuneItemViewModel> selectedParameters)
        {

        }


        /// <summary>
        /// The command parameter is ignored. The flag is set only while the override runs, so
        /// IsEnabled set inside it does not re-raise.
        /// </summary>
        bool ICommand.CanExecute(object? a)
        {
            IsInCanExecuteCallback = true;
            var result= CanExecuteOverride(Owner.SelectedParameters);
            IsInCanExecuteCallback = false;
            return result;
        }

        void ICommand.Execute(object? parameter)
        {
            // another parameter could be passed in here, we don't use it, we only want the currently selected parameters
            ExecuteOverride(Owner.SelectedParameters);
        }
    }
}
