/*
 * Shows scalar and enum PIDs as a folder tree and reports selection through two bubbling routed
 * events. When the DataContext changes, HandleDataContextChanged either takes the PIDs it is given
 * or loads them, wraps each in a view model, and BuildTree and InsertInTree file each one under
 * nested folder nodes taken from its slash-separated path. The new root replaces the previous one,
 * whose CleanUp is called first, and the root's Items become the tree view's data. Each tree
 * selection change runs both selection handlers, so a parameter event and a folder event are
 * raised together; in each, an old or new value of the other kind becomes null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DataAcquisition.Interfaces;
using Common;
using Common.Interfaces;
using DataAcquisition.Common;
using DataAcquisition.DaqTransformers.Bitfield;
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Lorsatix.Pid.Loader;
using PowerCal.UI.Converters;
using PowerCal.UI.AttachedProperties;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.EventArgs;
using Ixravo.PowerCal.ViewModels.Interfaces;

namespace PowerCal.UI.Controls
{
    public class PidItemTree : ParameterTree
    {
        #region Events

        /// <summary>
        /// Bubbles up from this control, so an ancestor can handle parameter selection without
        /// holding a reference to the tree.
        /// </summary>
        public static readonly RoutedEvent ParameterSelectionChangedEvent = EventManager.RegisterRoutedEvent("ParameterSelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(PidItemTree));

        public event SelectionChangedEventHandler ParameterSelectionChanged
        {
            add { AddHandler(ParameterSelectionChangedEvent, value); }
            remove { RemoveHandler(ParameterSelectionChangedEvent, value); }
        }
        
        /// <summary>
        /// Raised on the same selection changes as ParameterSelectionChanged, but with the old and
        /// new values typed as folder nodes.
        /// </summary>
        public static readonly RoutedEvent FolderSelectionChangedEvent = EventManager.RegisterRoutedEvent("FolderSelectionChanged", RoutingStrategy.Bubble, typeof(FolderSelectionChangedEventHandler), typeof(PidItemTree));

        public event FolderSelectionChangedEventHandler FolderSelectionChanged
        {
            add { AddHandler(FolderSelectionChangedEvent, value); }
            remove { RemoveHandler(FolderSelectionChangedEvent, value); }
        }

        public delegate void SelectionChangedEventHandler(object sender, ParameterSelectionChangedEventArgs<IBasePidItemViewModel, AssetTreeItemViewModel> e);

        public delegate void FolderSelectionChangedEventHandler(object sender, ParameterSelectionChangedEventArgs<AssetTreeItemViewModel, AssetTreeItemViewModel> e);
        #endregion

        #region Properties

        /// <summary>
        /// Flat list of every view model built by the last DataContext change; it is cleared and
        /// refilled each time and is the input that the folder tree is built from.
        /// </summary>
        public IList<IBasePidItemViewModel> PidItems { get; } = new ObservableCollection<IBasePidItemViewModel>();
        public IDaqObservable DaqObservable { get; set; }
        /// <summary>
        /// Service locator used to resolve the PID loader locator when PIDs have to be loaded
        /// instead of passed in.
        /// </summary>
        protected IDI Di = DILocator.Instance;
        #endregion

        public PidItemTree()
        {
            // The selector and converter keys must exist in this control's Resources, otherwise
            // the as-cast yields null and the property assignments below throw; a missing template
            // or brush key only assigns null.
            var template = Resources["ParameterListTemplateSelector"] as ParameterListDataTemplateSelector;
            template.FolderTemplate = Resources["hierarchicalFolderLevel"] as HierarchicalDataTemplate;
            template.PidItemTemplate = Resources["pidItemLevel"] as DataTemplate;
            template.SelectablePidTemplate = Resources["selectablePidItemLevel"] as DataTemplate;

            var expanderTemplate = Resources["ExpanderChangeStatusConverter"] as ExpanderChangedStatusConverter;
            expanderTemplate.UnsavedChangesBrush = Resources["UnSavedChangeBrush"] as System.Windows.Media.Brush;
            expanderTemplate.DifferentFromFixedBrush = Resources["SavedChangeBrush"] as System.Windows.Media.Brush;
            expanderTemplate.WarningBrush = Resources["WarningBrush"] as System.Windows.Media.Brush;
            expanderTemplate.IsSelectedBrush = Resources["IsSelectedBrush"] as System.Windows.Media.Brush;
            expanderTemplate.ExpanderDefaultBrush = Resources["TreeViewItem.TreeArrow.Static.Stroke"] as System.Windows.Media.Brush;
            
            // Both handlers are attached to the same event, so one selection change raises the
            // parameter event and then the folder event.
            ParameterTreeView.SelectedItemChanged += HandleSelectedItemChanged;
            ParameterTreeView.SelectedItemChanged += HandleSelectedFolderChanged;
            ParameterTreeView.MouseDoubleClick += HandleMouseDoubleClick;
        }

        #region Public methods
        /// <summary>
        /// Directly selected PIDs are added as they are, while a selected folder contributes every
        /// visible PID beneath it at any depth through GetGroupChildren; the IsVisible filter
        /// applies only to the folder case. With nothing selected the result is an empty list.
        /// </summary>
        public virtual IEnumerable<IBasePidItemViewModel> GetSelectedItems()
        {
            List<IBasePidItemViewModel> result = new List<IBasePidItemViewModel>();
            var items = TreeViewMultipleSelection.GetSelected(ParameterTreeView);
            if (items != null) 
            {
                foreach (var item in items)
                {
                    if (item is IBasePidItemViewModel)
                    {
                        result.Add(item as IBasePidItemViewModel);
                    }
                    else if(item is AssetTreeItemViewModel)
                    {
                        foreach (var child in GetGroupChildren(item as AssetTreeItemViewModel))
                        {
                            if ((child as IBasePidItemViewModel).IsVisible)
                            {
                                result.Add(child);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Looks only at the direct children of each root-level container, and the first non-null
        /// container found wins; ContainerFromItem returns null for items without a generated
        /// container, so null can come back for an item that is in the tree. Items that are not PID
        /// view models always return null.
        /// </summary>
        public DependencyObject GetItemContainer(object item)
        {
            DependencyObject retVal = null;
            if (item is IBasePidItemViewModel)
            {
                foreach (object rootItem in ParameterTreeView.Items)
                {
                    if (ParameterTreeView.ItemContainerGenerator.ContainerFromItem(rootItem) is TreeViewItem container)
                    {
                        retVal = retVal ?? container.ItemContainerGenerator.ContainerFromItem(item);
                    }
                }
            }
            return retVal;
        }

        #endregion

        #region Protected methods

        protected override void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Cleared first so that view models from the previous context are not carried into the
            // new tree.
            PidItems.Clear();
            List<IPid> pids = null;
            // A PID sequence is used in its own order; any other value causes loading, and only
            // the loaded PIDs are sorted by display name.
            if (e.NewValue is IEnumerable<IPid> pidsAsIEnumerable)
            {
                pids = pidsAsIEnumerable.ToList();
            }
            else
            {
                PidLoaderDetails loaderDetails = new PidLoaderDetails { SetNames = new List<string>{""} };
                // A string is used as the name of the PID set to load; for any other value the
                // tree view's data is cleared and the default loader details are used.
                if (e.NewValue is string)
                {
                    loaderDetails = new PidLoaderDetails { SetNames = new List<string> { e.NewValue as string } };
                }
                else
                {
                    ParameterTreeView.DataContext = null;
                }

                var locator = Di.One<IPidLoaderLocator>();
                pids = locator
                    .Locate(DataAcquisitionActorNames.LorsatixProvider)
                    .LoadOrSupplementPids(loaderDetails).ToList();
                // The Bitfield loader, the loader details and the PIDs loaded so far are passed to
                // the helper, and its result is sorted by display name.
                pids = BitfieldPidHelper.LoadAndFilterBitfieldPids(locator.Locate("Bitfield"), loaderDetails, pids)
                    .OrderBy(p => p.GetDisplayName()).ToList();
            }

            // This filter applies to both branches above, so PIDs of any other type from either
            // source are dropped before view models are made.
            pids = pids.Where(p => p is LorsatixScalarPid || p is LorsatixEnumPid).ToList();//Scalar and Enum pids only

            foreach (var pid in pids)
            {
                var vm = CreatePidViewModel(pid);
                // A null result from CreatePidViewModel is skipped, so that PID never reaches the
                // tree.
                if (vm != null)
                {
                    PidItems.Add(vm);
                }
            }

            var tree = new AssetTreeItemViewModel(false);
            var finalTree = BuildTree(PidItems, tree);
            // The old root is cleaned up only after the new tree is complete; _Root is null on the
            // first change, which the null-conditional call allows.
            _Root?.CleanUp();
            _Root = finalTree;
            ExpandNodesInInitialTreeView(finalTree);
            ParameterTreeView.DataContext = finalTree.Items;
            base.HandleDataContextChanged(sender, e);
        }

        /// <summary>
        /// Expands the top-level nodes so their children show in the initial view.
        /// </summary>
        /// <param name="tree">The tree to start from</param>
        protected virtual void ExpandNodesInInitialTreeView(AssetTreeItemViewModel tree)
        {
            foreach (var child in tree.Children)
            {
                child.IsExpandedNode = true;
            }
        }

        /// <summary>
        /// Override point for subclasses that need different view models; a null return keeps the
        /// PID out of the tree.
        /// </summary>
        protected virtual IBasePidItemViewModel CreatePidViewModel(IPid pid)
        {
            return PidItemViewModelFactory.New(pid);
        }

        protected AssetTreeItemViewModel BuildTree(IEnumerable<IBasePidItemViewModel> pidVms, AssetTreeItemViewModel root)
        {
            foreach (var pidVm in pidVms)
            {
                // Example: a path of "/Engine/ Fuel /" is trimmed to "Engine/ Fuel ", split into
                // "Engine" and " Fuel ", and each part is trimmed to Engine and Fuel. Split always
                // yields at least one segment, so every PID ends up inside at least one folder and
                // never directly on the root.
                var path = pidVm.Pid.GetPath().Trim('/').Split('/').Select(i => i.Trim(' ')).ToList();
                InsertInTree(path, pidVm, root);
            }

            return root;
        }

        /// <summary>
        /// Consumes the path from the front, one segment per level, so the caller's list is left
        /// empty; the PID is added to the node that is reached once no segments remain.
        /// </summary>
        protected void InsertInTree(List<string> path, IBasePidItemViewModel pidVm, AssetTreeItemViewModel node)
        {
            if (path.Count == 0)
            {
                node.Add(pidVm);
                return;
            }

            var match = path[0];
            path.RemoveAt(0);
            // Folder names match case-insensitively, and the first spelling seen names the folder:
            // Engine followed by ENGINE gives one node called Engine.
            var found = node.Children.FirstOrDefault(i => i.GroupName.ToLower() == match.ToLower());
            if (found == null)
            {
                // New folders start collapsed; only the top level is expanded afterwards, by
                // ExpandNodesInInitialTreeView.
                var item = new AssetTreeItemViewModel(false)
                {
                    GroupName = match,
                    IsExpandedNode = false
                };

                node.Add(item);
                InsertInTree(path, pidVm, item);
            }
            else
            {
                InsertInTree(path, pidVm, found);
            }
        }

        protected override void HandleSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            base.HandleSelectedItemChanged(sender, e);
            // The parent is taken from the multiple selection's start item rather than from
            // e.NewValue.
            var topItem = TreeViewMultipleSelection.GetStartItem(ParameterTreeView);
            var parent = GetParent(topItem);
            // The as-casts turn old or new values that are not PID view models into null, for
            // example when a folder is selected; the third argument is always null.
            var eventArgs = new ParameterSelectionChangedEventArgs<IBasePidItemViewModel, AssetTreeItemViewModel>(e.OldValue as IBasePidItemViewModel, e.NewValue as IBasePidItemViewModel, null, parent, ParameterSelectionChangedEvent)
            { Source = this };

            RaiseEvent(eventArgs);
        }

        protected override void HandleSelectedFolderChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Unlike HandleSelectedItemChanged, this does not call the base handler; old or new
            // values that are not folder nodes become null.
            var topItem = TreeViewMultipleSelection.GetStartItem(ParameterTreeView);
            var parent = GetParent(topItem);
            var eventArgs = new ParameterSelectionChangedEventArgs<AssetTreeItemViewModel, AssetTreeItemViewModel>(e.OldValue as AssetTreeItemViewModel, e.NewValue as AssetTreeItemViewModel, null, parent, FolderSelectionChangedEvent)
            { Source = this };

            RaiseEvent(eventArgs);
        }

        protected void HandleMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }


        /// <summary>
        /// Depth-first and lazy: the PIDs of each subfolder are yielded, recursively, before this
        /// folder's own PIDs. Example: folder A holding PID p and subfolder B with PID q yields q
        /// and then p.
        /// </summary>
        protected IEnumerable<IBasePidItemViewModel> GetGroupChildren(AssetTreeItemViewModel pAssetTreeItem)
        {
            foreach (var assetTreeItem in pAssetTreeItem.Children)
            {
                foreach (var grandChild in GetGroupChildren(assetTreeItem))
                {
                    yield return grandChild;
                }
            }

            foreach (var pidItem in pAssetTreeItem.PidItems)
            {
                yield return pidItem;
            }
        }
        #endregion
    }
}
