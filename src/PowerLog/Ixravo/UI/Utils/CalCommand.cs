/*
 * A base command whose Execute ignores its parameter and calls the abstract Do, and whose
 * CanExecute always returns true, so a subclass only has to supply Do and a Description.
 */
using Ixravo.UI.Utils.Interfaces;
using System;
using System.Windows.Input;

namespace Ixravo.UI.Utils
{
    public abstract class CalCommand : IUniversalUICommand
    {

        public abstract void Do();
        public virtual string Description { get; set; }
        public event EventHandler CanExecuteChanged;

        #region ICommand Members

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }


        public virtual void Execute(object parameter)
        {
            Do();
        }

        #endregion
    }
}
