/*
 * A WPF tree control that loads a Vehicle data context into a browsable tree of calibration view
 * models, one top-level folder per tune, and reports selections and double clicks as bubbling
 * routed events. When the data context changes, HandleDataContextChanged unhooks the old view
 * models and clears the caches. It then builds view models for each tune through
 * CreateTuneItemsViewModels and arranges them by A2L function groups when the calibration has
 * them, or by calibration groups otherwise. It stores each tune's items in Tunes, then hooks
 * value-change events so HasChanges stays current. Selection handling compares against
 * _currentFolder so that a folder event fires only when the containing folder really changes.
 * UpdateFixedItemsForModule later uses the Tunes keys to give matching items a new fixed
 * calibration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Calibrations;
using Calibrations.CalibrationItems;
using Calibrations.Exceptions;
using Calibrations.Interfaces;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Ixravo.PowerCal.ViewModels.EventArgs;
using PowerCal.Model;
using Serilog;
using DataLogging.Common.Models.Pids;
using Ixravo.PowerCal.ViewModels.Pids;
using Ixravo.PowerCal.ViewModels.Functions;
using Ixravo.PowerCal.ViewModels.Maps;
using Ixravo.PowerCal.ViewModels.Scalars;
using PowerCal.UserData;
using System.Windows.Media;
using PowerCal.UI.ViewModels;
using PowerCal.UI.AttachedProperties;
using PowerCal.UI.Converters;
using PowerCal.UI.Properties;

namespace PowerCal.UI.Controls
{
    /// <summary>
    /// Extends ParameterTree with calibration-specific loading, grouping and events, and also
    /// implements INotifyPropertyChanged so plain CLR listeners can observe HasChanges.
    /// </summary>
    public class CalItemParameterTree : ParameterTree, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to true. The filter is rerun only when the value goes through the
        /// ShowAllScalars wrapper setter; a change made directly through SetValue does not reach
        /// DoFilter.
        /// </summary>
        public static readonly DependencyProperty ShowAllScalarsProperty = DependencyProperty.Register(
            nameof(ShowAllScalars), typeof(bool), typeof(CalItemParameterTree), new PropertyMetadata(true));

        /// <summary>
        /// Defaults to false. It is written only through the private HasChanges setter, which also
        /// raises PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty HasChangesProperty = DependencyProperty.Register(
            nameof(HasChanges), typeof(bool), typeof(CalItemParameterTree), new PropertyMetadata(false));

        /// <summary>
        /// Bubbling, so any ancestor element can listen for parameter selections without a
        /// reference to this control.
        /// </summary>
        public static readonly RoutedEvent ParameterSelectionChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ParameterSelectionChanged), RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(CalItemParameterTree));

        public static readonly RoutedEvent FolderSelectionChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(FolderSelectionChanged), RoutingStrategy.Bubble, typeof(FolderSelectionChangedEventHandler), typeof(CalItemParameterTree));

        /// <summary>
        /// Raised from HandleTreeViewItemDoubleClick with the tune item that was double clicked, or
        /// a new view model made from it.
        /// </summary>
        public static readonly RoutedEvent CalItemDoubleClickedEvent = EventManager.RegisterRoutedEvent(
            nameof(CalItemDoubleClicked), RoutingStrategy.Bubble, typeof(CalItemDoubleClickedEventHandler), typeof(CalItemParameterTree));

        public delegate void CalItemDoubleClickedEventHandler(object sender, ItemDoubleClickedEventArgs<IBaseTuneItemViewModel> e);

        public delegate void FolderSelectionChangedEventHandler(object sender, ParameterSelectionChangedEventArgs<AssetTreeItemViewModel, AssetTreeItemViewModel> e);

        public delegate void SelectionChangedEventHandler(object sender, ParameterSelectionChangedEventArgs<IBaseItemViewModel, AssetTreeItemViewModel> e);

        /// <summary>
        /// Flat list of every view model built for the current vehicle across all tunes, DMR pids
        /// included. It is the list used for unhooking, hooking and HasChanges, and after a vehicle
        /// loads it is replaced by the plain list built there.
        /// </summary>
        private IList<ITreeViewableBaseItemViewModel> _assetList;
        /// <summary>
        /// One All Scalars folder for each tune built through LoadTreeItemsFromCalGroups.
        /// FilterSpecialGroups adjusts their visibility, and the list is cleared on every data
        /// context change.
        /// </summary>
        private readonly List<AssetTreeItemViewModel> _AllScalarsGroups = new List<AssetTreeItemViewModel>();
        /// <summary>
        /// Folder containing the last selection, or null for a top-level node. Folder events are
        /// raised only when a newly computed folder differs from this value.
        /// </summary>
        private AssetTreeItemViewModel _currentFolder;
        /// <summary>
        /// Supplies the heat map preferences read each time a tune's view models are created.
        /// </summary>
        private readonly UserPreferenceStore _PreferenceStore;

        /// <summary>
        /// Keyed by the tune folder name, module type plus a space plus calibration id, for example
        /// "ECM 1234". Each value holds only that tune's tune items; pids are left out. Add throws
        /// if two tunes produce the same key.
        /// </summary>
        public Dictionary<string, IEnumerable<IBaseTuneItemViewModel>> Tunes { get; set; } = new Dictionary<string, IEnumerable<IBaseTuneItemViewModel>>();

        /// <summary>
        /// Every resource looked up below must exist with the expected type, because the results of
        /// the as casts are dereferenced without null checks.
        /// </summary>
        public CalItemParameterTree() : base()
        {
            // Starts empty, so unhooking and HasChanges work before any data context arrives.
            _assetList = new ObservableCollection<ITreeViewableBaseItemViewModel>();
            _bIsDragging = false;
            _currentFolder = null;
            _Root = new AssetTreeItemViewModel(false);

            // Setup Template Selector
            ParameterListDataTemplateSelector pParameterTemplateSelector = Resources["ParameterListTemplateSelector"] as ParameterListDataTemplateSelector;
            // hierarchicalFolderLevel
            // parameterItemLevel
            pParameterTemplateSelector.FolderTemplate = Resources["hierarchicalFolderLevel"] as HierarchicalDataTemplate;
            pParameterTemplateSelector.ParameterItemTemplate = Resources["parameterItemLevel"] as DataTemplate;
            // Pid and selectable pid items share the parameter item template.
            pParameterTemplateSelector.PidItemTemplate = Resources["parameterItemLevel"] as DataTemplate;
            pParameterTemplateSelector.SelectablePidTemplate = Resources["parameterItemLevel"] as DataTemplate;

            // Setup Change Status Converter
            ChangedStatusConverter pStatusConverter = Resources["ChangeStatusConverter"] as ChangedStatusConverter;
            // The converters are shared resources, so the brushes are assigned once here rather
            // than in XAML.
            pStatusConverter.UnsavedChangesBrush = Resources["UnSavedChangeBrush"] as Brush;
            pStatusConverter.DifferentFromFixedBrush = Resources["SavedChangeBrush"] as Brush;
            pStatusConverter.WarningBrush = Resources["WarningBrush"] as Brush;

            // Setup Expanders Change Status Converter
            ExpanderChangedStatusConverter pExpanderStatusConverter = Resources["ExpanderChangeStatusConverter"] as ExpanderChangedStatusConverter;
            pExpanderStatusConverter.UnsavedChangesBrush = Resources["UnSavedChangeBrush"] as Brush;
            pExpanderStatusConverter.WarningBrush = Resources["WarningBrush"] as Brush;
            pExpanderStatusConverter.DifferentFromFixedBrush = Resources["SavedChangeBrush"] as Brush;
            pExpanderStatusConverter.IsSelectedBrush = Resources["IsSelectedBrush"] as Brush;
            pExpanderStatusConverter.ExpanderDefaultBrush = Resources["TreeViewItem.TreeArrow.Static.Stroke"] as Brush;

            // Load user preferences
            _PreferenceStore = new UserPreferenceStore();

            // Setup Event for Handling TreeView Selection
            ParameterTreeView.SelectedItemChanged += HandleSelectedItemChanged;
            // Lets a right click move focus to the item under the pointer before a context menu
            // opens.
            ParameterTreeView.PreviewMouseRightButtonDown += OnPreviewMouseRightButtonDown;
        }

        public ParameterContextMenuViewModel ContextMenuDataContext
        {
            // Null when there is no context menu or its DataContext is some other type, and
            // callers check for that.
            get { return (ContextMenu?.DataContext) as ParameterContextMenuViewModel; }
        }

        public bool ShowAllScalars
        {
            get { return (bool)GetValue(ShowAllScalarsProperty); }
            set 
            {
                SetValue(ShowAllScalarsProperty, value);
                // Reapplies the current search text and flags immediately so the All Scalars
                // folders follow the new setting.
                DoFilter(SearchTextBoxCtrl.Text, SearchOptionsCtrl.SelectedSearchFlags, true); 
            }
        }

        public bool HasChanges
        {
            get { return (bool)GetValue(HasChangesProperty); }
            private set 
            {
                SetValue(HasChangesProperty, value);
                // Raised in addition to the dependency property change so code listening through
                // INotifyPropertyChanged is notified.
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("HasChanges"));
            }
        }

        /// <summary>
        /// Pids are filtered out; only calibration tune items are returned.
        /// </summary>
        public IEnumerable<IBaseTuneItemViewModel> TuneItems => _assetList?.OfType<IBaseTuneItemViewModel>();

        public event SelectionChangedEventHandler ParameterSelectionChanged
        {
            add { AddHandler(ParameterSelectionChangedEvent, value); }
            remove { RemoveHandler(ParameterSelectionChangedEvent, value); }
        }

        public event FolderSelectionChangedEventHandler FolderSelectionChanged
        {
            add { AddHandler(FolderSelectionChangedEvent, value); }
            remove { RemoveHandler(FolderSelectionChangedEvent, value); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event CalItemDoubleClickedEventHandler CalItemDoubleClicked
        {
            add { AddHandler(CalItemDoubleClickedEvent, value); }
            remove { RemoveHandler(CalItemDoubleClickedEvent, value); }
        }

        /// <summary>
        /// Handles tree selection itself and marks the event handled, so the base ParameterTree
        /// handler runs only when this method calls it. There are three cases: a parameter is newly
        /// selected; a folder other than the current one is selected; or the current folder is
        /// selected again, which is treated as selecting its first scalar.
        /// </summary>
        protected override void HandleSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            e.Handled = true;
            TreeViewItem pTreeViewItem;
            AssetTreeItemViewModel pNewFolder = null;

            // Handle Multi-Selection
            if (TreeViewMultipleSelection.GetSelected(ParameterTreeView).Count > 1)
            {
                // With more than one item selected, the start item may not be the one that just
                // changed, so the TreeViewItem is found from the new value instead.
                pTreeViewItem = TreeViewMultipleSelection.FindTreeViewItemFromHeaderContext(ParameterTreeView, e.NewValue);
            }
            else
            {
                // With a single selection, the start item is the TreeViewItem that was just
                // selected.
                pTreeViewItem = TreeViewMultipleSelection.GetStartItem(ParameterTreeView);
            }

            // Notify the change of the selected item.
            if (e.NewValue is IBaseItemViewModel && e.NewValue != LastSelectedItem)
            {
                // The folder that owns the selected parameter becomes the candidate new current
                // folder.
                pNewFolder = GetParent(pTreeViewItem);
                ParameterSelectionChangedEventArgs<IBaseItemViewModel, AssetTreeItemViewModel> pSelectionChangedArgs = 
                    new ParameterSelectionChangedEventArgs<IBaseItemViewModel, AssetTreeItemViewModel>(
                        e.OldValue as IBaseItemViewModel, e.NewValue as IBaseItemViewModel,
                        _currentFolder, pNewFolder, ParameterSelectionChangedEvent)
                    {
                        Source = this
                    };

                // The folder event is raised before the parameter event, and _currentFolder is
                // updated before raising, so parameter handlers run with the folder state already
                // switched.
                if (pNewFolder != _currentFolder)
                {
                    ParameterSelectionChangedEventArgs<AssetTreeItemViewModel, AssetTreeItemViewModel> pFolderChangedArgs =
                        new ParameterSelectionChangedEventArgs<AssetTreeItemViewModel, AssetTreeItemViewModel>(
                            e.OldValue as AssetTreeItemViewModel, e.NewValue as AssetTreeItemViewModel,
                            _currentFolder, pNewFolder, FolderSelectionChangedEvent)
                        {
                            Source = this
                        };
                    _currentFolder = pNewFolder;
                    RaiseEvent(pFolderChangedArgs);
                }

                RaiseEvent(pSelectionChangedArgs);
                // The base handler runs only for parameter selections, not for folder selections.
                base.HandleSelectedItemChanged(sender, e);
            }
            else if (e.NewValue is AssetTreeItemViewModel)
            {
                // Reselecting the folder that is already current falls through to the scalar case
                // below.
                if (_currentFolder != e.NewValue)
                {
                    // Are we dealing with a parent node or a actually the parent of the selected item
                    if (GetParentTreeViewItem(pTreeViewItem) == null)
                    {
                        // A node with no parent TreeViewItem is a top-level node and counts as no
                        // folder.
                        pNewFolder = null;
                    }
                    // Checking this first as the Scalars Folder can't get to the Parent of the change item
                    // As the change item has been merged with the real scalar item. The Item lives in the root
                    // of the tree while in the Cal Teams View.
                    else if (pTreeViewItem.Header is AssetTreeItemViewModel &&
                        (pTreeViewItem.Header as AssetTreeItemViewModel).GroupName != Properties.Resources.SCALARS)
                    {
                        // An ordinary folder is its own current folder.
                        pNewFolder = pTreeViewItem.Header as AssetTreeItemViewModel;
                    }
                    else
                    {
                        // A Scalars folder maps to its parent, so moving between a calibration
                        // folder and its Scalars subfolder does not count as a folder change.
                        pNewFolder = GetParent(pTreeViewItem);
                    }

                    // Have we really changed?
                    if (_currentFolder != pNewFolder)
                    {
                        // Create image list based on selected item
                        ParameterSelectionChangedEventArgs<AssetTreeItemViewModel, AssetTreeItemViewModel> pFolderChangedArgs =
                            new ParameterSelectionChangedEventArgs<AssetTreeItemViewModel, AssetTreeItemViewModel>(
                                e.OldValue as AssetTreeItemViewModel, e.NewValue as AssetTreeItemViewModel, 
                                _currentFolder, pNewFolder, FolderSelectionChangedEvent)
                            {
                                Source = this
                            };

                        // Updated before raising, matching the order used for parameter
                        // selections.
                        _currentFolder = pNewFolder;
                        RaiseEvent(pFolderChangedArgs);
                    }
                }
                else
                {
                    // Scalar ......... ICK!
                    IBaseTuneItemViewModel pTunableScalar = null;
                    // Only a Scalars folder yields an item here, namely its first calibration
                    // item. For any other folder the selection event still fires, with a null new
                    // value.
                    var pTreeViewItemsViewModel = pTreeViewItem.Header as AssetTreeItemViewModel;
                    if (pTreeViewItemsViewModel != null && pTreeViewItemsViewModel.GroupName == Properties.Resources.SCALARS)
                    {
                        pTunableScalar = pTreeViewItemsViewModel.CalItems.FirstOrDefault();
                    }

                    ParameterSelectionChangedEventArgs<IBaseTuneItemViewModel, AssetTreeItemViewModel> pSelectionChangedArgs =
                        new ParameterSelectionChangedEventArgs<IBaseTuneItemViewModel, AssetTreeItemViewModel>(
                            e.OldValue as IBaseTuneItemViewModel, pTunableScalar,
                            _currentFolder, _currentFolder, ParameterSelectionChangedEvent)
                        {
                            Source = this
                        };

                    RaiseEvent(pSelectionChangedArgs);
                    // Recording the scalar as the last selection makes a later click on that same
                    // item skip the parameter branch above.
                    LastSelectedItem = pTunableScalar;
                }
            }

            // Notify Context Menu
            ParameterContextMenuViewModel pContext = ContextMenuDataContext;
            // The context menu hears about every selection change, folder ones included, and gets
            // only the selected tune items, with folders expanded to their visible contents.
            if (pContext != null)
                pContext.OnParameterSelectionChanged(GetSelectedItems()?.OfType<IBaseTuneItemViewModel>());
        }

        /// <summary>
        /// Acts only while the left button is pressed and only when the clicked TreeViewItem's
        /// DataContext is a tune item. Folders and pids raise nothing.
        /// </summary>
        protected override void HandleTreeViewItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IBaseTuneItemViewModel pTunableCalItem = (sender as TreeViewItem)?.DataContext as IBaseTuneItemViewModel;
                if (pTunableCalItem != null)
                {
                    // Handle asking for parameters we don't want to add heat maps to.
                    // Getting a HeatMap item for a 1d or greater than 2d map should not be allowed.
                    if( pTunableCalItem is FunctionTuneItemViewModelEx ||
                        pTunableCalItem is MapTuneItemViewModel)
                    {
                        // Function and map items are replaced by whatever the factory's
                        // single-argument New returns for them; every other tune item is sent out
                        // unchanged.
                        pTunableCalItem = TuneItemViewModelFactory.Instance.New(pTunableCalItem);
                    }

                    // Create the event
                    ItemDoubleClickedEventArgs<IBaseTuneItemViewModel> pValuesTableArgs =
                        new ItemDoubleClickedEventArgs<IBaseTuneItemViewModel>(pTunableCalItem, CalItemDoubleClickedEvent)
                        {
                            Source = this
                        };

                    // Lets get this out there
                    RaiseEvent(pValuesTableArgs);
                }
            }
        }

        /// <summary>
        /// Rebuilds everything for a new Vehicle. Old handlers must be removed before _assetList is
        /// cleared, because after that the old view models can no longer be reached to unhook them.
        /// </summary>
        protected override void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Need to un hook previous viewModels
            foreach (var pViewModel in _assetList.OfType<IBaseTuneItemViewModel>())
            {
                pViewModel.TuneValueChanged -= TuneItemViewModel_TuneValueChanged;
                pViewModel.PropertyChanged -= TuneItemViewModel_PropertyChanged;
            }

            // Clear out our Cache
            Tunes.Clear();

            // Clear out history since we de hooking events above
            _assetList.Clear();
            // Clearing the search box means the new tree starts unfiltered.
            SearchTextBoxCtrl.Clear();
            _AllScalarsGroups.Clear();
            // The old root is cleaned up. If the new value is not a Vehicle, _Root keeps this
            // cleaned-up node.
            _Root?.CleanUp();

            // Stays null unless some tune reports errors, and that null is what suppresses the
            // message box at the end.
            StringBuilder pErrorsOnLoadingTunes = null;

            // Create new ViewModels
            List<ITreeViewableBaseItemViewModel> pList = new List<ITreeViewableBaseItemViewModel>();
            // Any data context that is not a Vehicle takes the else branch and leaves the tree
            // empty.
            Vehicle pVehicle = e.NewValue as Vehicle;

            // Load Items...
            if (pVehicle != null)
            {
                // Invisible container whose Items become the tree's DataContext, so each tune
                // folder shows at the top level.
                AssetTreeItemViewModel pFolders = new AssetTreeItemViewModel(false);

                // Collects the view models of every tune, which become _assetList.
                List<ITreeViewableBaseItemViewModel> pSubList = new List<ITreeViewableBaseItemViewModel>();

                foreach (Tune pTune in pVehicle.Tunes)
                {
                    StringBuilder pTuneErrors;
                    // pList is replaced for each tune, so grouping and the Tunes entry see only
                    // this tune's items, while pSubList gathers them all.
                    pList = CreateTuneItemsViewModels(pTune, out pTuneErrors);
                    // Tune error lists are joined with commas, so failures "A,B" in one tune and
                    // "C" in the next read "A,B,C".
                    if (pTuneErrors != null)
                    {
                        if (pErrorsOnLoadingTunes == null)
                            pErrorsOnLoadingTunes = new StringBuilder();
                        else
                            pErrorsOnLoadingTunes.Append(",");
                        pErrorsOnLoadingTunes.Append(pTuneErrors);
                    }
                    if(pTune.Calibration.DmrPids?.Any() == true)
                    {
                        // DMR pids are appended after the tune items, so they reach the A2L
                        // grouping and _assetList but never the Tunes entry, which keeps only tune
                        // items.
                        pList.AddRange(pTune.Calibration.DmrPids.Select((x) => new DmrPidItemViewModel(x) { IsVisible = true }));
                    }
                    pSubList.AddRange(pList);

                    AssetTreeItemViewModel CalGroups;
                    // A2L function groups take priority. Calibration groups are the fallback, and
                    // only that path creates an All Scalars folder.
                    if (pTune.Calibration.A2lFunctionGroups?.Any() == true)
                        CalGroups = LoadTreeItemsFromA2lFunctions(pList, pTune.Calibration.A2lFunctionGroups);
                    else
                        CalGroups = LoadTreeItemsFromCalGroups(pList);

                    // This name is both the visible folder title and the Tunes key that
                    // UpdateFixedItemsForModule searches.
                    CalGroups.GroupName = pTune.ModuleType + " " + pTune.Calibration.Id;
                    CalGroups.IsExpandedNode = true;
                    CalGroups.ToolTip = Properties.Resources.TEMPLATE + ":" + pTune.Calibration.TemplateName + "  " +
                                        Properties.Resources.REVISION + ":" + pTune.Calibration.TemplateVersion;

                    Tunes.Add(CalGroups.GroupName, pList.OfType<IBaseTuneItemViewModel>().ToList());

                    pFolders.Add(CalGroups);
                }

                // Replaces the starting ObservableCollection with a plain list, so later changes
                // to it do not notify bindings.
                _assetList = pSubList;
                ParameterTreeView.DataContext = pFolders.Items;
                _Root = pFolders;
            }
            else
            {
                // No vehicle: the tree is emptied, and since _assetList was cleared above,
                // HasChanges ends up false.
                ParameterTreeView.DataContext = null;
            }

            // Hook Events for Value Changed
            bool bHasChanges = false;
            // Hooks the new view models and sets HasChanges to true if any item already differs
            // from its fixed value.
            foreach (var pParam in _assetList.OfType<IBaseTuneItemViewModel>())
            {
                // Each item's difference state is refreshed before IsChangedFromFixed is read, so
                // the initial HasChanges reflects the new data.
                pParam.ScanForDifferences();
                pParam.TuneValueChanged += TuneItemViewModel_TuneValueChanged;
                pParam.PropertyChanged += TuneItemViewModel_PropertyChanged;
                if (!bHasChanges && pParam.IsChangedFromFixed)
                    bHasChanges = true;
            }
            // Assigned once after the loop, so listeners get a single notification.
            HasChanges = bHasChanges;

            // Scroll to top of list
            if (ParameterTreeView.DataContext != null)
            {
                (ParameterTreeView.Template.FindName("_tv_scrollviewer_", ParameterTreeView) as ScrollViewer)?.ScrollToHome();
            }

            // Report any issue we have.
            if (pErrorsOnLoadingTunes != null)
            {
                // Shown after the tree is built and before base.HandleDataContextChanged runs. The
                // call blocks until the user dismisses it.
                MessageBox.Show(pErrorsOnLoadingTunes.ToString(), "Tune Load Errors");
            }

            base.HandleDataContextChanged(sender, e);
        }

        protected override void FilterSpecialGroups(string searchText)
        {
            // True when the search text contains non-whitespace characters, despite the name.
            bool bIsFilterStringEmpty = !String.IsNullOrWhiteSpace(searchText);
            foreach (var AllScalarsGroup in _AllScalarsGroups)
            {
                // The &= can only hide a folder, never show it. A folder stays visible only if it
                // already was, ShowAllScalars is true and the search text is blank. Typing "rpm"
                // therefore hides every All Scalars folder.
                AllScalarsGroup.IsVisibleForSearchFilter &= (ShowAllScalars && !bIsFilterStringEmpty);
            }
        }

        /// <summary>
        /// Watches only IsVisible changes from tune items.
        /// </summary>
        private void TuneItemViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsVisible")
            {
                IBaseTuneItemViewModel pProperty = sender as IBaseTuneItemViewModel;
                if (pProperty != null && pProperty.IsVisibleForSearchFilter)
                {
                    // The refresh is queued with BeginInvoke rather than run inline, so it happens
                    // after the property change completes. Each qualifying change queues its own
                    // refresh.
                    Dispatcher.BeginInvoke(new Action(RefreshTreeCollectionView));
                }
            }
        }

        /// <summary>
        /// Builds one view model per calibration item, paired with the fixed item that has the same
        /// Id. Items that throw are skipped and reported by name. errorList stays null when nothing
        /// fails.
        /// </summary>
        private List<ITreeViewableBaseItemViewModel> CreateTuneItemsViewModels(Tune tune, out StringBuilder errorList)
        {
            errorList = null;

            // Initialize Heat Mapping
            bool bFunctionsHeatMapEnabled = _PreferenceStore.ReadOrCreateTypedPreference<bool>("me.IsFunctionsHeatMapEnabled", true).Result;
            bool bMapsHeatMapEnabled = _PreferenceStore.ReadOrCreateTypedPreference<bool>("me.IsMapsHeatMapEnabled", true).Result;

            List<ITreeViewableBaseItemViewModel> pListOfViewModels = new List<ITreeViewableBaseItemViewModel>();
            foreach (ICalibrationItem pCalItem in tune.Calibration.CalibrationItems)
            {
                try
                {
                    ICalibrationItem pCalFixedItem = tune.FixedCalibration.FindCalibrationItem(pCalItem.Id);
                    // Function items use the functions flag; every other item type uses the maps
                    // flag.
                    bool bIsHeatMappable = (pCalItem is Function) ? bFunctionsHeatMapEnabled : bMapsHeatMapEnabled;
                    IBaseTuneItemViewModel pCalItemViewModel = 
                        TuneItemViewModelFactory.Instance.New(pCalItem, pCalFixedItem, bIsHeatMappable, false);

                    // A null result from the factory is dropped silently and is not reported as an
                    // error.
                    if (pCalItemViewModel != null)
                        pListOfViewModels.Add(pCalItemViewModel);

                }
                catch (Exception pError)
                {
                    // cache up any and all errors about one of the tunable items
                    // having an issue. I think I am only showing the ones I know about.
                    // I am collecting all of this into one report for the end user.
                    if (errorList == null)
                        errorList = new StringBuilder();

                    // Each failed name is followed by a comma, and the last comma is trimmed
                    // below, so failures on "A" and "B" give "A,B".
                    errorList.Append(pCalItem.Name + ",");

                    // Log for Historical
                    Log.Error(string.Format("{0}: {1}", pCalItem.Name, pError.Message));
                }
            }

            // All done lets clean up the last character
            if(errorList != null)
                errorList.Remove(errorList.Length - 1, 1);

            // The returned order follows the calibration's item order.
            return pListOfViewModels;
        }

        /// <summary>
        /// Gives each tune item of the matching tunes a new fixed calibration item, looked up by
        /// Id. An item whose update fails is switched with ToggleTuneMode and its error is
        /// collected. An empty list means every update succeeded.
        /// </summary>
        public List<CalibrationItemException> UpdateFixedItemsForModule(Calibration tuneCalibration, Calibration newFixedCalibration)
        {
            List<CalibrationItemException> pUpdateErrorsList = new List<CalibrationItemException>();

            // Grab all the Tunes for the uploaded module
            IEnumerable<KeyValuePair<string, IEnumerable<IBaseTuneItemViewModel>>> pTunesForDownloadedModule =
                Tunes.Where((x) => x.Key.Contains(tuneCalibration.ModuleType) && x.Key.Contains(tuneCalibration.Id));

            // Turn Fixed Calibration Items into a dictionary
            Dictionary<string, BaseCalItem> pNewFixedCalItems = new Dictionary<string, BaseCalItem>();
            foreach (BaseCalItem pCalItems in newFixedCalibration.CalibrationItems)
            {
                pNewFixedCalItems[pCalItems.Id] = pCalItems;
            }

            // Update Tunable Items
            foreach (var pTunes in pTunesForDownloadedModule)
            {
                foreach (var pTuneItem in pTunes.Value)
                {
                    ICalibrationItem pNewFixedItem = newFixedCalibration.FindCalibrationItem(pTuneItem.TunableCalItem.Id);
                    // UpdateFixedCalItem receives whatever FindCalibrationItem returns for the Id,
                    // which may be nothing when the new fixed calibration lacks that item.
                    if (!pTuneItem.UpdateFixedCalItem(pNewFixedItem, out CalibrationItemException pError))
                    {
                        pTuneItem.ToggleTuneMode();
                        pUpdateErrorsList.Add(pError);
                    }
                }
            }

            return pUpdateErrorsList;
        }

        /// <summary>
        /// Handles value changes from every hooked tune item and recomputes HasChanges across all
        /// items each time.
        /// </summary>
        private void TuneItemViewModel_TuneValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Invoke runs the recompute on the UI thread and blocks the caller until it finishes,
            // because HasChanges is a dependency property.
            Dispatcher.Invoke( new Action(()=>
            {
                HasChanges = _assetList.OfType<IBaseTuneItemViewModel>().Any((x) => x.IsChangedFromFixed);
            }));
        }

        /// <summary>
        /// Creates the hierarchical view of parameters based on A2l Functions.
        /// </summary>
        /// <param name="assets">IEnumerable of ViewModels</param>
        /// <param name="a2lFunctionGroups">Functions as delivered by vm</param>
        /// <returns>ViewModel representing the root of the Parameter Tree.</returns>
        private AssetTreeItemViewModel LoadTreeItemsFromA2lFunctions(IEnumerable<ITreeViewableBaseItemViewModel> assets, IEnumerable<A2lFunctionGroup> a2lFunctionGroups)
        {
            // Builds a root holding Characteristics, a flat list of every tune item, and
            // Functions, the A2L hierarchy. Placeholder nodes for all functions are made in a
            // first pass so that sub-function references resolve no matter the order in which
            // functions are listed.
            AssetTreeItemViewModel pRoot = new AssetTreeItemViewModel(true);
            AssetTreeItemViewModel pCharacteristics = new AssetTreeItemViewModel(false) { GroupName = "Characteristics" };
            AssetTreeItemViewModel pFunctions = new AssetTreeItemViewModel(false) { GroupName = "Functions" };
            pRoot.Add(pCharacteristics);
            pRoot.Add(pFunctions);

            // Create Group for Calibration Parameters
            foreach (IBaseTuneItemViewModel pVM in assets.OfType<IBaseTuneItemViewModel>())
            {
                pCharacteristics.Add(pVM);
            }

            // Create Lookup Table for all Calibration Parameters
            Dictionary<string, ITreeViewableBaseItemViewModel> assetTree = assets.ToDictionary(x => ((IBaseItemViewModel)x).Name);

            // Create a place holder node for each function
            Dictionary<string, AssetTreeItemViewModel> functionNodes = new Dictionary<string, AssetTreeItemViewModel>();
            foreach (A2lFunctionGroup functionGroup in a2lFunctionGroups)
            {
                AssetTreeItemViewModel pFunction = new AssetTreeItemViewModel(false) { GroupName = functionGroup.Name };
                // If two function groups share a name, the later one's node replaces the earlier
                // one.
                functionNodes[functionGroup.Name] = pFunction;
            }

            // Build Parameter Tree Based on A2l Functions
            foreach (A2lFunctionGroup functionGroup in a2lFunctionGroups)
            {
                var pFunctionNode = functionNodes[functionGroup.Name];
                // A function with sub-functions gets only their nodes; unknown sub-function names
                // are skipped. Its own characteristics and measurements are then not shown.
                if (functionGroup.SubFunctionNames?.Any() == true)
                {
                    foreach (var subfunctionName in functionGroup.SubFunctionNames)
                    {
                        if (functionNodes.TryGetValue(subfunctionName, out AssetTreeItemViewModel subGroup))
                        {
                            // The same node object is reused, so a sub-function can appear under
                            // each parent that lists it and also at the Functions level.
                            pFunctionNode.Add(subGroup);
                        }
                    }
                }
                else
                {
                    // The five categories are always considered in this order. Each becomes a
                    // child folder only if at least one of its names matches a loaded asset.
                    IEnumerable<Tuple<string, Func<A2lFunctionGroup, IEnumerable<string>>>> nodeOptions =
                                                                      new List<Tuple<string, Func<A2lFunctionGroup, IEnumerable<string>>>>()
                    {
                        new Tuple<string, Func<A2lFunctionGroup, IEnumerable<string>>>("Defined Characteristics", (x) => x.DefCharacteristicNames),
                        new Tuple<string, Func<A2lFunctionGroup, IEnumerable<string>>>("Input Variables", (x) => x.InMeasurementNames),
                        new Tuple<string, Func<A2lFunctionGroup, IEnumerable<string>>>("Local Variables", (x) => x.LocMeasurementNames),
                        new Tuple<string, Func<A2lFunctionGroup, IEnumerable<string>>>("Output Variables", (x) => x.OutMeasurementNames),
                        new Tuple<string, Func<A2lFunctionGroup, IEnumerable<string>>>("Referenced Characteristics", (x) => x.RefCharacteristicNames)
                    };
                    
                    foreach (var nodeDefinition in nodeOptions)
                    {
                        IEnumerable<string> nodeNames = nodeDefinition.Item2(functionGroup);
                        if ((nodeNames != null) && nodeNames.Any())
                        {
                            AssetTreeItemViewModel pGroupedNodes = new AssetTreeItemViewModel(false) { GroupName = nodeDefinition.Item1 };

                            foreach (string nodename in nodeNames)
                            {
                                // Names with no loaded asset are skipped, as are assets that are
                                // neither tune items nor pids.
                                if (assetTree.TryGetValue(nodename, out ITreeViewableBaseItemViewModel asset))
                                {
                                    // Add Calibration Parameter Item
                                    if (asset is IBaseTuneItemViewModel item)
                                        pGroupedNodes.Add(item);

                                    // Add PID Item
                                    else if (asset is IBasePidItemViewModel pid)
                                        pGroupedNodes.Add(pid);
                                }
                            }

                            if (pGroupedNodes.Items.Any())
                                pFunctionNode.Add(pGroupedNodes);
                        }
                    }
                }

                // Functions that end up empty are left out of the Functions folder.
                if (pFunctionNode.Items.Any())
                    pFunctions.Add(pFunctionNode);   // add node to function tree
            }
            return pRoot;
        }

        /// <summary>
        /// Creates the hierarchical view of parameters based on their Calibration Groups.
        /// </summary>
        /// <param name="assets">IEnumerable of ViewModels</param>
        /// <returns>ViewModel representing the root of the Parameter Tree.</returns>
        private AssetTreeItemViewModel LoadTreeItemsFromCalGroups(IEnumerable<ITreeViewableBaseItemViewModel> assets)
        {
            // Builds the folder tree from each tune item's calibration group chains. Pids are not
            // placed here. The All Scalars folder is created first so it is the root's first
            // child, starts visible according to ShowAllScalars, and is registered for search
            // filtering.
            AssetTreeItemViewModel pRoot = new AssetTreeItemViewModel(true);
            AssetTreeItemViewModel pCurrent = null;
            AssetTreeItemViewModel pAllScalarsFolder = FindOrCreateSubGroup(Properties.Resources.ALL_SCALARS, pRoot);
            pAllScalarsFolder.IsVisibleForSearchFilter = ShowAllScalars;
            _AllScalarsGroups.Add(pAllScalarsFolder);

            foreach (IBaseTuneItemViewModel pVM in assets.OfType<IBaseTuneItemViewModel>())
            {
                pCurrent = pRoot;

                // Handle Unknown Calibration Parameters
                // They should all be placed under a Unknown folder.
                if (pVM.TunableCalItem.Groups.Count == 0)
                {
                    // Items with no calibration groups collect in one shared "Unknown" folder
                    // under the root.
                    AssetTreeItemViewModel pFolder = FindOrCreateSubGroup("Unknown", pRoot);
                    pFolder.Add(pVM);
                }
                // Lets put the known parameters into the right structure
                else
                {
                    // Need to go into the defined folders for this calibration
                    // and fill ones for groups missed within the calibration
                    foreach (CalGroup pGroup in pVM.TunableCalItem.Groups)
                    {
                        // An item can belong to several groups, and it is placed once for each
                        // group chain.
                        CalGroup pChild = pGroup.Child;

                        // Create Calibration Folder for the Parameter
                        pCurrent = FindOrCreateSubGroup(pGroup.Name, pRoot);

                        // Create remaining Calibration Folders for the Parameter
                        for (; pChild != null && pCurrent != null; pChild = pChild.Child)
                        {
                            // Walks the child chain; a chain Engine then Idle puts the item under
                            // root/Engine/Idle. A normalizer group name yields null, which stops
                            // the walk and skips placement for that chain.
                            pCurrent = FindOrCreateSubGroup(pChild.Name, pCurrent);
                        }

                        // Add the parameter to the right folder
                        if (pCurrent != null)
                        {
                            // Scalars go one level deeper, into a Scalars subfolder of the leaf,
                            // and are also copied under All Scalars in a folder named after the
                            // top-level group. A scalar in Engine then Idle lands in
                            // Engine/Idle/Scalars and in All Scalars/Engine.
                            if ((pVM is BaseScalarTuneItemViewModel))
                            {
                                // now have the option of showing all scalars
                                pCurrent = FindOrCreateSubGroup(Properties.Resources.SCALARS, pCurrent);

                                // Add Parameter Item to the New All Scalar Folder
                                AssetTreeItemViewModel pAllScalars = FindOrCreateSubGroup(pGroup.Name, pAllScalarsFolder);
                                pAllScalars.Add(pVM);
                            }

                            pCurrent.Add(pVM);
                        }
                    }
                }
            }
            return pRoot;
        }

        /// <summary>
        /// Helper method to create a Parameter Tree Folders
        /// </summary>
        /// <param name="psName">Name of the Folder to Create</param>
        /// <param name="pRoot">Place to start searching for it.</param>
        /// <returns>Create or Found Parameter Tree Folder</returns>
        private AssetTreeItemViewModel FindOrCreateSubGroup(string psName, AssetTreeItemViewModel pRoot)
        {
            // Returns null for the X and Y normalizer group names, compared case-insensitively.
            // Otherwise it returns the direct child folder of that name, matched
            // case-insensitively, creating and appending one if none exists. Only direct children
            // are searched, and callers must handle the null.
            AssetTreeItemViewModel pFolder = null;

            // Special Y Normalizer check
            // We can easily drop the hierarchy instead of weird mismatches. 
            // We already have our own Normalizer grouping... lets filter them out
            // and show them in that new location instead of a calibration location.
            // If normalizers are causing issues we can manually fix the pXML.
            if (psName.Equals(Properties.Resources.Y_NORMALIZERS_GROUP, StringComparison.OrdinalIgnoreCase) ||
                psName.Equals(Properties.Resources.X_NORMALIZERS_GROUP, StringComparison.OrdinalIgnoreCase))
            {
                return pFolder;
            }

            pFolder = pRoot.Children.FirstOrDefault((b) => psName.Equals(b.GroupName, StringComparison.OrdinalIgnoreCase));

            // add new AssetTreeItemViewModel if required
            if (pFolder == null)
            {
                pFolder = new AssetTreeItemViewModel(false) { GroupName = psName };
                pRoot.Add(pFolder);
            }

            return pFolder;
        }

        /// <summary>
        /// Retrieves all selected items, and the items under a group if a group is selected.
        /// </summary>
        /// <returns>IEnumerable of selected Items under Parameter Tree.</returns>
        public IEnumerable<IBaseItemViewModel> GetSelectedItems()
        {
            // Folders are expanded recursively to their items, and anything hidden by the current
            // filter is left out. No de-duplication is done, so an item selected both directly and
            // through its folder appears twice.
            List<IBaseItemViewModel> rSelected = new List<IBaseItemViewModel>();
            IList selectedItems = TreeViewMultipleSelection.GetSelected(ParameterTreeView);
            if (selectedItems != null)
            {
                // For each item we need to check if it is a group. If so concat them all into the output IEnumerable
                // If it not just add it to the output ienumerable.
                foreach (object viewModel in selectedItems)
                {
                    if (viewModel is AssetTreeItemViewModel pAssetTreeItem)
                    {
                        IEnumerable<ITreeViewableBaseItemViewModel> children = GetGroupChildren(pAssetTreeItem);

                        // Make sure we grab only children that are shown in the filtered tree
                        foreach (ITreeViewableBaseItemViewModel pChild in children)
                        {
                            if (pChild.IsVisible)
                                rSelected.Add((IBaseItemViewModel)pChild);
                        }
                    }
                    else if (viewModel is ITreeViewableBaseItemViewModel pBaseItem)
                    {
                        if (pBaseItem.IsVisible)
                            rSelected.Add((IBaseItemViewModel)pBaseItem);
                    }
                }
            }
            return rSelected;
        }

        /// <summary>
        /// Recursive method for collecting the Parameter Tree contents into an IEnumerable.
        /// Used internally for getting selected item, when a group item is selected in the Parameter Tree.
        /// </summary>
        /// <param name="pAssetTreeItem">Item to start looking in (recursive)</param>
        /// <returns>IEnumerable of all children in this part of the Parameter Tree</returns>
        private IEnumerable<ITreeViewableBaseItemViewModel> GetGroupChildren(AssetTreeItemViewModel pAssetTreeItem)
        {
            // We have sub asset folders
            foreach (AssetTreeItemViewModel pChildAssetTreeItem in pAssetTreeItem.Children)
            {
                // Depth first: sub-folder contents come first, then this folder's calibration
                // items, then its pids. Folders themselves are never yielded.
                foreach (ITreeViewableBaseItemViewModel pChild in GetGroupChildren(pChildAssetTreeItem))
                {
                    yield return pChild;
                }
            }

            // We have parameters
            foreach (ITreeViewableBaseItemViewModel pParameterItem in pAssetTreeItem.CalItems)
            {
                // As an iterator this runs lazily, so the tree is read at the time the caller
                // enumerates.
                yield return pParameterItem;
            }

            // We have pids
            foreach (ITreeViewableBaseItemViewModel pChild in pAssetTreeItem.PidItems)
            {
                yield return pChild;
            }
        }

        public override void ShowChangedParams_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The show-changed command is enabled only while at least one tune item differs from
            // its fixed value.
            e.CanExecute = _assetList.OfType<IBaseTuneItemViewModel>().Any((p) => p.IsChangedFromFixed);
        }

        public override void ShowChangedParams_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A missing or non-bool command parameter turns the changed-only filter off.
            var show = e.Parameter as bool?;
            if (show.HasValue)
            {
                ShowChangedOnly = show.Value;
            }
            else
            {
                ShowChangedOnly = false;
            }
        }

        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Resolves the TreeViewItem under the pointer, since the original source is usually an
            // element inside its template.
            TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (treeViewItem != null)
            {
                // Get focus as I should have done in the  xaml.
                treeViewItem.Focus();  
                // Set as handled, and let event fire.
                e.Handled = true;
            }
        }

        // Helper to search up the VisualTree
        static TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            // Climbs visual parents until a TreeViewItem is found. It returns null when none
            // exists or when source starts as null.
            while (source != null && !(source is TreeViewItem))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);

            return source as TreeViewItem;
        }
    }
}
