/*
 * Holds display settings for map views as bindable properties: font sizes, scroll sensitivity,
 * colour sets and modification-token sizing. Each setter stores its value with no range check and
 * raises PropertyChanged with its own name, even when the value has not changed. The constructor
 * fills in defaults through those same setters.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;


namespace PowerCal.UI.Controls.Maps
{
    /// <summary>
    /// The Obsolete attribute makes the compiler warn wherever this type is used.
    /// </summary>
    [System.Obsolete("All styleing is done in xaml style sheets")]
    public class Styling : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields should change only through their properties; writing a field directly
        /// skips the change notification.
        /// </summary>
        private double _ScrollSensitivity;
        public double ScrollSensitivity
        {
            get { return _ScrollSensitivity; }
            set
            {
                _ScrollSensitivity = value;
                OnPropertyChanged("ScrollSensitivity");
            }
        }

        private double _LabelFontSize;
        public double LabelFontSize
        {
            get { return _LabelFontSize; }
            set
            {
                _LabelFontSize = value;
                OnPropertyChanged("LabelFontSize");
            }
        }

        /// <summary>
        /// The constructor does not set FontSize, so it stays 0 until assigned, unlike
        /// LabelFontSize, which defaults to 14.
        /// </summary>
        private double _FontSize;
        public double FontSize
        {
            get { return _FontSize; }
            set
            {
                _FontSize = value;
                OnPropertyChanged("FontSize");
            }
        }

        private Color _AxisValueColor;
        public Color AxisValueColor
        {
            get { return _AxisValueColor; }
            set
            {
                _AxisValueColor = value;
                OnPropertyChanged("AxisValueColor");
            }
        }

        /// <summary>
        /// LowColor, MidColor and HighColor default to pure green, yellow and red; the Diff colours
        /// default to a light red, white and a light blue.
        /// </summary>
        private Color _LowColor;
        public Color LowColor
        {
            get { return _LowColor; }
            set
            {
                _LowColor = value;
                OnPropertyChanged("LowColor");
            }
        }

        private Color _MidColor;
        public Color MidColor
        {
            get { return _MidColor; }
            set
            {
                _MidColor = value;
                OnPropertyChanged("MidColor");
            }
        }

        private Color _HighColor;
        public Color HighColor
        {
            get { return _HighColor; }
            set
            {
                _HighColor = value;
                OnPropertyChanged("HighColor");
            }
        }

        private Color _DiffLowColor;
        public Color DiffLowColor
        {
            get { return _DiffLowColor; }
            set
            {
                _DiffLowColor = value;
                OnPropertyChanged("DiffLowColor");
            }
        }

        private Color _DiffMidColor;
        public Color DiffMidColor
        {
            get { return _DiffMidColor; }
            set
            {
                _DiffMidColor = value;
                OnPropertyChanged("DiffMidColor");
            }
        }

        private Color _DiffHighColor;
        public Color DiffHighColor
        {
            get { return _DiffHighColor; }
            set
            {
                _DiffHighColor = value;
                OnPropertyChanged("DiffHighColor");
            }
        }

        private Color _BaseFontColor;
        public Color BaseFontColor
        {
            get { return _BaseFontColor; }
            set
            {
                _BaseFontColor = value;
                OnPropertyChanged("BaseFontColor");
            }
        }
        private Color _ModifiedFontColor;
        public Color ModifiedFontColor
        {
            get { return _ModifiedFontColor; }
            set
            {
                _ModifiedFontColor = value;
                OnPropertyChanged("ModifiedFontColor");
            }
        }


        /// <summary>
        /// No default is given here, so the value stays default(Color), with zero alpha, until it
        /// is set.
        /// </summary>
        private Color _SelectionOverlayColor;
        public Color SelectionOverlayColor
        {
            get { return _SelectionOverlayColor; }
            set
            {
                _SelectionOverlayColor = value;
                OnPropertyChanged("SelectionOverlayColor");
            }
        }

        private Color _BackgroundColor;
        public Color BackgroundColor
        {
            get { return _BackgroundColor; }
            set
            {
                _BackgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }

        /// <summary>
        /// The token defaults to size 6, a uniform margin of 2 and black.
        /// </summary>
        private double _ModificationTokenSize;
        public double ModificationTokenSize
        {
            get { return _ModificationTokenSize; }
            set
            {
                _ModificationTokenSize = value;
                OnPropertyChanged("ModificationTokenSize");
            }
        }

        private Thickness _ModificationTokenMargin;
        public Thickness ModificationTokenMargin
        {
            get { return _ModificationTokenMargin; }
            set
            {
                _ModificationTokenMargin = value;
                OnPropertyChanged("ModificationTokenMargin");
            }
        }

        private Color _ModificationTokenColor;
        public Color ModificationTokenColor
        {
            get { return _ModificationTokenColor; }
            set
            {
                _ModificationTokenColor = value;
                OnPropertyChanged("ModificationTokenColor");
            }
        }


        /// <summary>
        /// Each assignment goes through its setter and so raises PropertyChanged, though no handler
        /// can be attached yet during construction.
        /// </summary>
        public Styling()
        {
            ScrollSensitivity = 0.25;
            AxisValueColor = Colors.SkyBlue;
            // Color.FromRgb sets alpha to 255, so these colours are fully opaque.
            LowColor = Color.FromRgb(0, 255, 0);
            MidColor = Colors.Yellow;
            HighColor = Colors.Red;
            DiffLowColor = Color.FromRgb(255, 66, 66);
            DiffMidColor = Colors.White;
            DiffHighColor = Color.FromRgb(50, 200, 255);
            BaseFontColor = Colors.Black;
            ModifiedFontColor = Colors.Black;
            LabelFontSize = 14;
            ModificationTokenColor = Colors.Black;
            ModificationTokenSize = 6;
            ModificationTokenMargin = new Thickness(2);
            BackgroundColor = Colors.White;
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This method is public, so callers can raise notifications themselves; the
        /// null-conditional call does nothing when there are no subscribers.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
