/*
 * Holds a numeric value with a text description for one drop-down entry, and raises
 * PropertyChanged with the property's name whenever either is assigned so bound views re-read it.
 */
using System.ComponentModel;
namespace Ixravo.PowerCal.ViewModels
{
    public class DropDownData : INotifyPropertyChanged
    {

        public double Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // There is no equality check, so assigning the value already stored still raises
                // PropertyChanged.
                _Value = value;
                OnPropertyChanged("Value");
            }
        }

        public string Description
        {
            get
            {
                return _Description;
            }

            set
            {
                _Description = value;
                OnPropertyChanged("Description");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        private double _Value;
        private string _Description;
    }
}
