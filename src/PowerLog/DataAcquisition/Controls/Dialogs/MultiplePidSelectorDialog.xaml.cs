/*
 * Code-behind for a window where the user checks several PIDs in a tree. Setting DataContext also
 * gives the tree the view model's PidItemsSource, and the tree's Loaded handler pre-checks the
 * view model's InitialPidsToSelect. On submit, the optional callback can veto the selection;
 * otherwise the selection is stored on the view model and the window closes, with a true
 * DialogResult only when at least one PID was chosen.
 */
using DataAcquisition.Controls.ViewModels;
using DataAcquisition.Interfaces;
using Ixravo.PowerCal.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace DataAcquisition.Controls.Dialogs
{
    public partial class MultiplePidSelectorDialog : Window
    {
        public MultiplePidSelectorDialog()
        {
            InitializeComponent();
        }

        public new MultiplePidSelectorDialogViewModel DataContext
        {
            get => base.DataContext as MultiplePidSelectorDialogViewModel;
            set
            {
                if (value != base.DataContext)
                {
                    base.DataContext = value;
                    // A null value throws here, so the setter needs a view model.
                    PidTree.DataContext = value.PidItemsSource;
                }
            }
        }
        /// <summary>
        /// When this is unset, submit is always allowed. It may receive null if the tree returns no
        /// selection.
        /// </summary>
        public Func<IEnumerable<IPid>, bool>? ValidateSelectedPidsCallback { get; set; }
        private bool PidTreeHasBeenLoaded { get; set; }

        private void HandleCancelClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void HandleSubmitClicked(object sender, RoutedEventArgs e)
        {
            var selectedPidViewModels = PidTree.GetSelectedItems();
            var selectedPids = selectedPidViewModels?.Select(x => x.Pid);
            var canSubmit = ValidateSelectedPidsCallback?.Invoke(selectedPids) ?? true;
            if (!canSubmit)
                return;

            DataContext.SelectedPids = selectedPids;
            // An empty or null selection still closes the window, but with a false result.
            DialogResult = DataContext.SelectedPids?.Any() ?? false;
            Close();
        }

        private void PidTree_Loaded(object sender, RoutedEventArgs e)
        {
            // Returns quietly if the sender is not the checkbox tree.
            var tree = sender as PowerCal.UI.Controls.CheckboxPidItemTree;
            if (tree is null)
                return;

            if (!PidTreeHasBeenLoaded)
            {
                // Only an initial list with at least one PID triggers pre-selection.
                if (DataContext?.InitialPidsToSelect?.Any() == true)
                {
                    tree.SelectItems(DataContext.InitialPidsToSelect);
                }
            }
        }
    }
}
