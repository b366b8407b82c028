/*
 * Base class for view models: calling NotifyPropertyChanged with a property name raises
 * PropertyChanged for that name, with no check of whether anything changed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ixravo.PowerCal.ViewModels
{
    public class PowerCalViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
