/*
 * Window for picking a single PID that closes with a true DialogResult when its view model raises
 * PidSelected, or with false on cancel.
 */
using Ixravo.PowerCal.ViewModels.Interfaces;
using System.Windows;

namespace DataAcquisition.Controls.Dialogs
{
    public partial class PidSelectorDialog : Window
    {
        public PidSelectorDialog()
        {
            InitializeComponent();
        }


        public new ViewModels.PidSelectorDialogViewModel DataContext
        {
            get => base.DataContext as ViewModels.PidSelectorDialogViewModel;
            set
            {
                if (value != base.DataContext)
                {
                    if (base.DataContext is ViewModels.PidSelectorDialogViewModel oldValue)
                    {
                        // Detaches from the previous view model so its later selections no longer
                        // close this window.
                        oldValue.PidSelected -= HandlePidSelected;
                    }
                    // A null value throws here, so a view model is required.
                    value.PidSelected += HandlePidSelected;
                    base.DataContext = value;
                }
            }
        }

        private void HandlePidSelected(object sender, Interfaces.IPid e)
        {
            DialogResult = true;
            Close();
        }

        private void HandleCancelClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
