/*
 * Code-behind for the sensor configuration window, which delegates all state to the view model it
 * receives. Buttons confirm with the user and then call the view model's Reset or SaveChanges,
 * closing the window after Discard or a confirmed Save. The add-row handler inserts a mapping
 * point through the view model and then moves keyboard focus into the new grid row so it opens for
 * editing.
 */
using System.Windows;
using System.Windows.Controls;
using PowerCal.Interfaces;
using PowerCal.UI.Controls.Extensions;

namespace PowerCal.UI.Dialogs.EASDialogs
{
    public partial class EASConfigurationDialog : Window
    {
        public EASConfigurationDialog(EASConfigurationDialogViewModel viewModel)
        {
            // DataContext is assigned before InitializeComponent so the XAML bindings find the
            // view model as they are created; the title reads PidDisplayLabel, which the view
            // model's constructor has already filled.
            this.DataContext = viewModel;
            InitializeComponent();
            this.Title = $"Configure {viewModel.PidDisplayLabel}";
        }

        /// <summary>
        /// Recovers the view model from DataContext; it is null if DataContext was later replaced
        /// with another type.
        /// </summary>
        private EASConfigurationDialogViewModel ViewModel => this.DataContext as EASConfigurationDialogViewModel;

        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Reset all changes?", "Reset to Defaults", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                ViewModel.Reset();
            }
        }

        private void DiscardButton_Click(object sender, RoutedEventArgs e)
        {
            // Restores the view model's working copy from the last saved PID before closing, so
            // closing without saving leaves nothing pending.
            ViewModel.Reset();
            this.Close();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Upload changes to device?", "Save Changes", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                var previousCursorState = this.Cursor;
                this.Cursor = System.Windows.Input.Cursors.Wait;
                // Blocks the UI thread while the PID is sent to the device; the wait cursor is
                // shown only for that span.
                ViewModel.SaveChanges();
                this.Cursor = previousCursorState;
                this.Close();
            }
        }

        private void AddScalingDataRow_Click(object sender, RoutedEventArgs e)
        {
            // With no selection, SelectedIndex is -1, so the new row goes to index 0, at the top.
            var rowIndex = ScalingData.SelectedIndex + 1; // add new rows after the selected row
            var point = ViewModel.AddSensorMappingPoint(rowIndex);
            // Scrolling first brings the new row into view so its cell can be found and focused
            // below.
            ScalingData.ScrollIntoView(point);

            // The index is looked up again in the grid's Items view, which GetCell is given,
            // rather than reusing the collection insert position.
            rowIndex = ScalingData.Items.IndexOf(point); // ensure row item index is used
            var focusedCell = ScalingData.GetCell(rowIndex, 0); // navigate to first cell

            focusedCell.Focus();
            ScalingData.BeginEdit();
        }
    }
}
