using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace Ixravo.PowerCal.ViewModels.StatusBar
{
    /// <summary>
    /// Provides a class representing general text that can be put on the status bar
    /// </summary>
    public class GeneralStatusItem : ObservableRecipient
    {
        #region Properties

        /// <summary>
        /// Gets the title of the status messaging item.
        /// </summary>
        public string Title
        {
            get;
            // Title raises no change notification, so it should only be set in the constructor.
            private set;
        }

        string _displayData;

        /// <summary>
        /// Gets or sets the string to show
        /// </summary>
        public string DisplayData
        {
            get
            {
                return _displayData;
            }
            set
            {
                // SetProperty notifies only when the value actually differs, so repeated identical
                // text does not refresh the view.
                this.SetProperty(ref _displayData, value);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralStatusItem"/> class.
        /// </summary>
        /// <param name="title">The title to display.</param>
        public GeneralStatusItem( string title )
        {
            this.Title = title;
        }

        #endregion

    }
}
