using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PowerCal.UI.ViewModels
{
    /// <summary>
    /// Base of the parameter tree's view models (ParameterContextMenuOption): property change notification.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
