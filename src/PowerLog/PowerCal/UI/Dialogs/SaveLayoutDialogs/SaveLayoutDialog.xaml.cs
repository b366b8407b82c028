/*
 * Code-behind for the save-layout window. Assigning the typed DataContext also subscribes to the
 * view model's LayoutSaved event, whose handler closes the window with DialogResult true whatever
 * the save result. Cancel closes it with false.
 */
using System.Windows;
using WindowsCommon.Extensions;

namespace PowerCal.UI.Dialogs.SaveLayoutDialogs
{
    /// <summary>
    /// Interaction logic for SaveLayoutDialog.xaml
    /// </summary>
    public partial class SaveLayoutDialog : Window
    {
        public new SaveLayoutDialogViewModel DataContext
        {
            get { return base.DataContext as SaveLayoutDialogViewModel; }
            set
            {
                base.DataContext = value; 
                value.LayoutSaved += HandleLayoutSaved;
            }
        }

        public SaveLayoutDialog()
        {
            InitializeComponent();
            this.CenterOnOwner(Application.Current.MainWindow);
            this.Loaded += SaveLayoutDialog_Loaded;
        }

        private void SaveLayoutDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting the whole placeholder name lets the first keystroke replace it.
            LayoutName.SelectAll();
        }

        private void HandleLayoutSaved(object sender, SaveLayoutCompleteArg e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
