/*
 * Holds four string settings, a text and three file paths, and implements INotifyPropertyChanged
 * so that bound views can follow them. Each setter stores the value and raises PropertyChanged
 * with the property's name, but only when the new string differs from the old one. Assigning a
 * value equal to the current one raises nothing, which avoids redundant refreshes.
 */
using System.ComponentModel;

namespace Calibrations
{
    public class TuneData : INotifyPropertyChanged
    {
        public string Text
        {
            get
            {
                return _sText;
            }
            set
            {
                // String != compares content, so assigning an equal but separate string raises
                // nothing, while changing null to "" counts as a change.
                if(_sText != value)
                {
                    _sText = value;
                    // The literal must match the property name exactly, or bound listeners will
                    // not react; the same holds in the other setters.
                    NotifyPropertyChanged("Text");
                }
            }
        }

        public string TuneBinaryPath
        {
            get
            {
                return _sTuneBinaryPath;
            }
            set
            {
                if(_sTuneBinaryPath != value)
                {
                    _sTuneBinaryPath = value;
                    NotifyPropertyChanged("TuneBinaryPath");
                }
            }
        }

        public string FixedBinaryPath
        {
            get
            {
                return _sFixedBinaryPath;
            }
            set
            {
                if(_sFixedBinaryPath != value)
                {
                    _sFixedBinaryPath = value;
                    NotifyPropertyChanged("FixedBinaryPath");
                }
            }
        }

        public string TemplatePath
        {
            get
            {
                return _sTemplatePath;
            }
            set
            {
                if (_sTemplatePath != value)
                {
                    _sTemplatePath = value;
                    NotifyPropertyChanged("TemplatePath");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Public, so other code can also raise a change for any name; when no handler is attached,
        /// nothing happens.
        /// </summary>
        public void NotifyPropertyChanged(string psProperty)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(psProperty));
            }
        }

        #region Fields

        private string _sText;

        private string _sTuneBinaryPath;

        private string _sFixedBinaryPath;

        private string _sTemplatePath;

        #endregion Fields
    }
}
