/*
 * Backs one option row in a search list. It holds display text, a selection state and a
 * SearchFlags value. Each setter stores the new value and raises PropertyChanged with the
 * property's name only when it differs from the stored one, so reassigning the same value notifies
 * nothing.
 */
using System;
using System.ComponentModel;
using Ixravo.PowerCal.ViewModels.Enums;

namespace Ixravo.PowerCal.ViewModels
{
    public class SearchOptionItemViewModel : INotifyPropertyChanged
    {
        String _sText;
        bool _bIsSelected;
        SearchFlags _searchFlag;


        public String Text
        {
            get { return _sText; }
            set
            {
                // String != compares contents, so assigning an equal string held in a different
                // instance raises no notification.
                if (_sText != value)
                {
                    _sText = value;
                    NotifyPropertyChanged("Text");
                }
            }
        }

        public bool IsSelected
        {
            get { return _bIsSelected; }
            set
            {
                if (_bIsSelected != value)
                {
                    _bIsSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public SearchFlags SearchFlag
        {
            get
            {
                return _searchFlag;
            }

            set
            {
                if (_searchFlag != value)
                {
                    _searchFlag = value;
                    NotifyPropertyChanged("SearchFlag");
                }
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(String psProperty)
        {
            // The null check skips raising when no handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(psProperty));
            }
        }

        #endregion
    }
}
