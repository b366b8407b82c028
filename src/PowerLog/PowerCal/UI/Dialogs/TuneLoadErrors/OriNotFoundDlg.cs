using PowerCal.Interfaces;
using PowerCal.Interfaces.Services;
using PowerCal.Model;

using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Calibrations;
using Calibrations.Exceptions;

using Microsoft.Win32;
using WindowsCommon.Win32;

namespace PowerCal.UI.Dialogs.TuneLoadErrors
{
    /// <summary>
    /// Interaction logic for OriNotFoundDlg.xaml
    /// </summary>
    public partial class OriNotFoundDlg : Window
    {
        /// <summary>
        /// Registered as a dependency property so XAML can bind to Message.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register("Message", typeof(string), typeof(OriNotFoundDlg));

        public OriNotFoundDlg()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Setting Owner keeps the dialog above the given window.
        /// </summary>
        public OriNotFoundDlg(Window owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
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
            // The finally block restores the earlier override even if ShowDialog throws. While the
            // modal is open, the null override lets each element show its own cursor.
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

        private void HandleSelectFixedClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Select Fixed is the only path here that returns true from ShowDialog.
            DialogResult = true;
            this.Close();
        }
    }
}
