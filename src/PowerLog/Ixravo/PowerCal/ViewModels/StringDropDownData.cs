/*
 * Holds a text value and its description for one drop-down entry, raising PropertyChanged so bound
 * controls refresh.
 */
using System.ComponentModel;
using Microsoft.Toolkit.Mvvm.Input;

namespace Ixravo.PowerCal.ViewModels
{
    public class StringDropDownData : INotifyPropertyChanged
    {
        private string _Value;
        public string Value {
            get { return _Value; }
            set
            {
                // Notifies on every assignment, even when the new value equals the old one.
                _Value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        private string _Description;
        public string Description {
            get { return _Description; }
            set
            {
                _Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
