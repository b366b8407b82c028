using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Calibrations;
using Calibrations.Exceptions;

using PowerCal.Interfaces;
using PowerCal.Interfaces.Services;
using Microsoft.Win32;

using WindowsCommon.Win32;

namespace PowerCal.UI.Dialogs.TuneLoadErrors
{
    /// <summary>
    /// Interaction logic for TuneLoadErrorsDlg.xaml
    /// </summary>
    public partial class TuneLoadErrorsDlg : Window
    {
        public TuneLoadErrorsDlg()
        {
            InitializeComponent();
        }


        private void HandleOkClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            // No DialogResult is set, so ShowDialog returns false.
            this.Close();
        }
        /// <summary>
        /// Requires DataContext to be a TuneLoadErrorsViewModel. Any other value makes this call
        /// throw.
        /// </summary>
        private void HandleSaveLog(object sender, RoutedEventArgs e)
        {
            (DataContext as TuneLoadErrorsViewModel).SaveLog();
        }
        /// <summary>
        /// This method fixes the problem with the wait cursor always being displayed. 
        /// When I was creating screenshots, I tried changing the cursor before getting the screenshot, but was only able to hide the busy cursor from appearing in some images. 
        /// Overriding the dialog's ShowDialog() to temporarily change the mouse cursor to the default (null), then reset the cursor afterwards, resolved this image.
        /// </summary>
        /// <returns></returns>
        public new bool? ShowDialog()
        {
            // make sure to set override on the dialog directly
            var overriddenCursor = Mouse.OverrideCursor; // cache any existing overridden cursor
            // Same cursor rule as OriNotFoundDlg: clear the override while modal and restore it in
            // finally.
            try
            {
                // specify that the mouse cursor should be default (null) 
                Mouse.OverrideCursor = null;
                return base.ShowDialog();
            }
            finally
            {
                // reset the mouse cursor
                Mouse.OverrideCursor = overriddenCursor;
            }
        }
    }
}
