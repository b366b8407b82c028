/*
 * Base for view models that raise INotifyPropertyChanged; derived setters call SetProperty, which
 * stores the value and notifies only when object.Equals reports a change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace Ixravo.PowerCal.ViewModels
{
    public abstract class NotifyingBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        /// <summary>
        /// prop defaults to the calling member's name through CallerMemberName; returns true only
        /// when the field was actually replaced.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string prop = null)
        {
            if (Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(prop);
            return true;
        }
    }
}
