/*
 * Presents PID items as checkboxes in the tree and supports Shift-range selection. The constructor
 * turns on recycling virtualization and hooks key handlers that set MultiSelectEnabled while
 * either Shift key is down. When a box is checked with Shift held and an earlier box is on record,
 * CheckBox_Checked also checks every search-visible item between the two, counting positions in a
 * list sorted by Group then Name. CreatePidViewModel builds selectable view models, and
 * GetSelectedItems and SelectItems read and write their IsSelected flags. A change of tree
 * selection clears the tree's multiple selection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PowerCal.UI.AttachedProperties;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Pids;

namespace PowerCal.UI.Controls
{
    public class CheckboxPidItemTree : PidItemTree
    {
        /// <summary>
        /// True only from a Shift key-down until its key-up on this control; only CheckBox_Checked
        /// reads it.
        /// </summary>
        private bool MultiSelectEnabled;
        /// <summary>
        /// True by default, so ExpandNodesInInitialTreeView expands every node; set to false to use
        /// the base class behaviour instead.
        /// </summary>
        public bool ExpandAllNodesOnInitialization { get; set; } = true;

        public CheckboxPidItemTree()
        {
            ParameterTreeView.SetValue(VirtualizingPanel.IsVirtualizingProperty, true);
            // Recycling lets the panel reuse item containers as rows scroll, so a container's
            // DataContext can change while the control is in use.
            ParameterTreeView.SetValue(VirtualizingPanel.VirtualizationModeProperty, VirtualizationMode.Recycling);

            this.KeyDown += CheckboxPidItemTree_KeyDown;
            this.KeyUp += CheckboxPidItemTree_KeyUp;
        }

        /// <summary>
        /// Anchor for range selection; every check replaces it, whether or not a range was
        /// selected.
        /// </summary>
        private IBasePidItemViewModel LastSelectedPidItem;

        protected override void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SelectablePidItemViewModel vm = (sender as CheckBox).DataContext as SelectablePidItemViewModel;

            if (MultiSelectEnabled && LastSelectedPidItem != null)
            {
                // Select all items between the two selected items.
                List<IBasePidItemViewModel> itemList = PidItems.OrderBy(x => (x as SelectablePidItemViewModel).Group).ThenBy(x => x.Name).ToList();

                int indexOfFirst = itemList.IndexOf(LastSelectedPidItem as SelectablePidItemViewModel);
                int indexOfOther = itemList.IndexOf(vm);

                // Equal indexes mean the anchor itself was checked again, so there is nothing to
                // select in between.
                if (indexOfFirst != indexOfOther)
                {
                    // Example: anchor at index 7 and new item at 3; the indexes are swapped to 3
                    // and 7, and items 3 to 7 inclusive are selected.
                    if (indexOfFirst > indexOfOther)
                    {
                        // Swap indexes if the first index is greater than the second index.
                        int indexTmp = indexOfOther;
                        indexOfOther = indexOfFirst;
                        indexOfFirst = indexTmp;
                    }

                    for (int index = indexOfFirst; index <= indexOfOther; index++)
                    {
                        SelectablePidItemViewModel selectable = itemList[index] as SelectablePidItemViewModel;
                        // Items hidden by the current search filter are skipped, so the range
                        // checks only items the user can see.
                        if (selectable != null && selectable.IsVisibleForSearchFilter)
                        {
                            selectable.IsSelected = true;
                        }
                    }
                }
            }

            LastSelectedPidItem = vm;
        }

        /// <summary>
        /// Clears TreeViewMultipleSelection state on a tree selection change; checked items are
        /// tracked separately through IsSelected.
        /// </summary>
        protected override void HandleSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewMultipleSelection.DeSelectAllItems(ParameterTreeView);
        }

        protected override void HandleSelectedFolderChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewMultipleSelection.DeSelectAllItems(ParameterTreeView);
        }

        protected override void ExpandNodesInInitialTreeView(AssetTreeItemViewModel tree)
        {
            if (ExpandAllNodesOnInitialization)
            {
                ExpandTreeViewItems(tree);
            }
            else
            {
                base.ExpandNodesInInitialTreeView(tree);
            }
        }

        /// <summary>
        /// An item that is not selectable counts as unselected, because the null-conditional gives
        /// null and null == true is false.
        /// </summary>
        private bool ItemIsSelectedPid(IBasePidItemViewModel pidVm)
        {
            return (pidVm as SelectablePidItemViewModel)?.IsSelected == true;
        }

        /// <summary>
        /// The query is lazy: it reads IsSelected when it is enumerated, not when this method is
        /// called.
        /// </summary>
        public override IEnumerable<IBasePidItemViewModel> GetSelectedItems()
        {
            return PidItems.Where(ItemIsSelectedPid);
        }

        protected override IBasePidItemViewModel CreatePidViewModel(DataAcquisition.Interfaces.IPid pid)
        {
            return PidItemViewModelFactory.NewSelectable(pid);
        }

        /// <summary>
        /// Only adds to the selection. Items whose Pid is not in the set keep their current
        /// IsSelected value.
        /// </summary>
        public void SelectItems(HashSet<DataAcquisition.Interfaces.IPid> pidsToSelect)
        {
            foreach (var vm in PidItems.OfType<SelectablePidItemViewModel>())
            {
                if (pidsToSelect.Contains(vm.Pid))
                {
                    vm.IsSelected = true;
                }
            }
        }

        private void CheckboxPidItemTree_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                MultiSelectEnabled = true;
            }
        }

        private void CheckboxPidItemTree_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                MultiSelectEnabled = false;
            }
        }
    }
}
