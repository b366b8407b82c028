/*
 * Command that wraps a parameterless action: it can always execute, ignores the command parameter
 * and runs the action on each Execute.
 */
using System;
using System.Windows.Input;

namespace PowerCal.UI.Dialogs.Commands
{
    public class DelegateCommand : ICommand
    {

        private Action DelegateAction { get; set; }

        public DelegateCommand(Action action)
        {
            DelegateAction = action;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;


        public void Execute(object parameter)
        {
            // A null action throws here.
            DelegateAction.Invoke();
        }
    }
}
