/*
 * Shows a modal notice window centred on the main window whose OK button just closes it; the
 * caller supplies the listed content through DataContext.
 */
using System.Windows;
using WindowsCommon.Extensions;

namespace PowerCal.UI.Dialogs.SaveCalFile
{
    /// <summary>
    /// Interaction logic for UnusedCalItemsDialog.xaml
    /// </summary>
    public partial class UnusedCalItemsDialog : Window
    {
        public UnusedCalItemsDialog()
        {
            InitializeComponent();
            this.CenterOnOwner(Application.Current.MainWindow);
        }

        private void HandleOkClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
