/*
 * Runs a modal window that lists calibration items from several tunes, either to save them to a
 * cal file or to apply a loaded cal file's data to them. Each public constructor first runs the
 * protected one for shared setup. It then sets a SaveCalFileViewModel as DataContext, with a mode
 * that decides which branch the save button handler takes. Clicking a column header re-sorts the
 * list's default collection view and swaps arrow header templates, and the previous header and
 * direction are kept between clicks. ShowDialog can first show a separate modal list of unused
 * items.
 */
using Microsoft.Win32;
using PowerCal.Interfaces;
using PowerCal.Tunes.Interfaces;
using PowerCal.UI.Controls.GridView;
using PowerCal.UI.Dialogs.SaveCalFile.ViewModels;
using Ixravo.PowerCal.ViewModels.Interfaces;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WindowsCommon.Extensions;

namespace PowerCal.UI.Dialogs.SaveCalFile
{
    /// <summary>
    /// Interaction logic for GridViewCalSaveDialog.xaml
    /// </summary>
    public partial class GridViewCalSaveDialog : Window
    {
        /// <summary>
        /// Constructor for the dialog, to be specialized by load and save constructors
        /// </summary>
        /// <param name="preferencesReader"></param>
        private IUserPreferenceReader preferencesReader;
        /// <summary>
        /// Shared setup only; the public constructors run after it and set the DataContext, and the
        /// load constructor replaces the title and label text set here.
        /// </summary>
        protected GridViewCalSaveDialog(IUserPreferenceReader preferencesReader)
        {
            this.preferencesReader = preferencesReader;
            InitializeComponent();
            this.CenterOnOwner(Application.Current.MainWindow);
            Title = "Cal Save";
            allAsLabel.Content = "Save All As";
        }

        /// <summary>
        /// Returns null when DataContext is not a SaveCalFileViewModel; the handlers below
        /// dereference it, so they depend on a public constructor having set it.
        /// </summary>
        public SaveCalFileViewModel ViewModel { get { return DataContext as SaveCalFileViewModel; } }

        /// <summary>
        /// The previous header and direction persist between clicks so that a second click on the
        /// same header can flip the order.
        /// </summary>
        private GridViewColumnHeader lastHeaderClicked = null;
        private ListSortDirection _lastDirection;

        /// <summary>
        /// Constructor to be used for saving cal files
        /// </summary>
        /// <param name="tunes"></param>
        /// <param name="preferencesReader"></param>
        /// <param name="saveEntire"></param>
        public GridViewCalSaveDialog(Dictionary<string, IEnumerable<IBaseTuneItemViewModel>> tunes,  IUserPreferenceReader preferencesReader, bool saveEntire = false)
            : this(preferencesReader)
        {
            DataContext = new SaveCalFileViewModel(tunes, saveEntire) { CurrentMode = SaveCalFileViewModel.Mode.Save };
        }

        /// <summary>
        /// Constructor to be used for loading cal files/data
        /// </summary>
        /// <param name="tunes"></param>
        /// <param name="preferencesReader"></param>
        /// <param name="calFile"></param>
        public GridViewCalSaveDialog(Dictionary<string, IEnumerable<IBaseTuneItemViewModel>> tunes, ICalFile calFile, IUserPreferenceReader preferencesReader)
            : this(preferencesReader)
        {
            var viewModel = new SaveCalFileViewModel(tunes, calFile) { CurrentMode = SaveCalFileViewModel.Mode.Apply };
            DataContext = viewModel;
            // A null calFile leaves the dialog in Save mode with its buttons as built, while a
            // non-null file switches to Apply, relabels the save button and hides the preview
            // button.
            if (calFile == null)
            {
                viewModel.CurrentMode = SaveCalFileViewModel.Mode.Save;
            }
            else
            {
                viewModel.CurrentMode = SaveCalFileViewModel.Mode.Apply;
                SaveButton.Content = "Apply";
                PreviewButton.IsEnabled = false;
                PreviewButton.Visibility = Visibility.Collapsed;
            }
            Title = "Cal Load";
            allAsLabel.Content = "Load All As";
        }

        /// <summary>
        /// Handle sorting on windows grid view when header column is clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SortCalibrationItems(object sender, RoutedEventArgs e)
        {
            // Padding headers fill the space to the right of the last column and have no column to
            // sort by, so they are ignored.
            if (e.OriginalSource is GridViewColumnHeader headerClicked &&
                headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                // Trace: the first click on a header gives Ascending, a second click on it gives
                // Descending, and a third gives Ascending again; clicking a different header
                // restarts at Ascending.
                if (headerClicked != lastHeaderClicked || _lastDirection == ListSortDirection.Descending)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    direction = ListSortDirection.Descending;
                }

                string targetProperty = GridViewColumnProperties.GetTargetProperty(headerClicked.Column);
                SortCalibrationItems(targetProperty, direction);

                // The selection column never gets an arrow template, and the check below never
                // clears its template, so whatever header it has is kept.
                if (targetProperty != nameof(CalibrationItemViewModel.IsSelected))
                {
                    if (direction == ListSortDirection.Ascending)
                    {
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
                    }
                }

                // Only the previously sorted header loses its arrow; if the same header is clicked
                // again, its template was just replaced above and is left alone.
                if (lastHeaderClicked != null && GridViewColumnProperties.GetTargetProperty(lastHeaderClicked.Column) != nameof(CalibrationItemViewModel.IsSelected)
                    && lastHeaderClicked != headerClicked)
                {
                    lastHeaderClicked.Column.HeaderTemplate = null;
                }

                lastHeaderClicked = headerClicked;
                _lastDirection = direction;
            }
        }

        /// <summary>
        /// Sort the list of items in the grid view by the specified column or property
        /// </summary>
        /// <param name="sortBy"></param>
        /// <param name="direction"></param>
        private void SortCalibrationItems(string sortBy, ListSortDirection direction)
        {
            // Sorting goes through the default view of the list's ItemsSource, so the underlying
            // collection keeps its order; clearing first keeps only one sort key active at a time.
            var dataView = CollectionViewSource.GetDefaultView(CalibrationItemSelectionListView.ItemsSource);
            dataView.SortDescriptions.Clear();
            dataView.SortDescriptions.Add(new SortDescription(sortBy, direction));
            dataView.Refresh();
        }

        /// <summary>
        /// Handle saving clicked to save cal file or apply cal data
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveCalFileClicked(object sender, RoutedEventArgs e)
        {
            // Both helpers catch exceptions and show the message, so the dialog reaches
            // DialogResult and Close after either branch, including when the file picker is
            // cancelled.
            if (ViewModel.CurrentMode == SaveCalFileViewModel.Mode.Save)
            {
                SaveCalFile();
            }
            else
            {
                ApplyCalFile();
            }
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Handle applying cal file
        /// </summary>
        private void ApplyCalFile()
        {
            try
            {
                ViewModel.ApplyCalFile();
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Handle saving cal file
        /// </summary>
        private void SaveCalFile()
        {
            // FilterIndex is one-based, so 2 preselects the CAL filter rather than All Files.
            var filterString = "All Files (*.*)|*.*|CAL Files (*.cal)|*.cal";

            var saveDialog = new SaveFileDialog()
            {
                Filter = filterString,
                FilterIndex = 2
            };

            // A blank or whitespace stored directory leaves InitialDirectory unset, so the picker
            // opens at its default location.
            string fileDir = preferencesReader.ReadPlainPreference("CalFileDir").Result;
            if (!string.IsNullOrWhiteSpace(fileDir))
            {
                saveDialog.InitialDirectory = fileDir;
            }

            // ShowDialog returns a nullable bool; a null or false result counts as cancelled, and
            // nothing is saved.
            if (saveDialog.ShowDialog().GetValueOrDefault())
            {
                try
                {
                    ViewModel.SaveCalFile(saveDialog.FileName);
                }
                catch (System.Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }

        /// <summary>
        /// Handle layout changes for item list when window is resized
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalibrationItemSelectionListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ListView lv = sender as ListView;
            GridView gv = lv.View as GridView;
            // Columns marked FixedWidthColumn keep their width; each other column is given what is
            // left after the vertical scrollbar, the summed fixed widths and a 10-unit margin. For
            // example, a 600-wide list with a 17-wide scrollbar and 200 of fixed columns sets each
            // other column to 373.
            var fixedWidth = gv.Columns.OfType<FixedWidthColumn>().Sum(t => t.FixedWidth);
            var columns = gv.Columns.Where(t => !(t is FixedWidthColumn)).ToList();
            foreach (var column in columns)
            {
                column.Width = lv.ActualWidth - System.Windows.SystemParameters.VerticalScrollBarWidth - fixedWidth - 10;
            }
        }

        /// <summary>
        /// Handle dialog show, including showing unused dialog if needed
        /// </summary>
        /// <param name="pbShowUnused"></param>
        /// <returns></returns>
        public bool? ShowDialog(bool pbShowUnused = true)
        {
            // The unused-items window is modal and must be closed before this dialog opens;
            // passing false or having no unused items skips it.
            if (pbShowUnused && ViewModel.UnusedItems.Count() > 0)
            {
                var unusedDialog = new UnusedCalItemsDialog()
                {
                    DataContext = ViewModel.UnusedItems,
                    Owner = Application.Current.MainWindow
                };

                unusedDialog.ShowDialog();
            }
            return base.ShowDialog();
        }
    }
}
