using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using PowerCal.UI.AttachedProperties;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Controls = System.Windows.Controls;

namespace PowerCal.UI.Controls
{
  #region Public Methods

  public partial class ParameterTree : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
    
    protected bool _bIsDragging;
    protected Point _startPosition;
    private System.Windows.Controls.TreeViewItem _selectedTreeViewItem;
    protected AssetTreeItemViewModel _Root;
    protected List<AssetTreeItemViewModel> _LastExpandedState;
    protected (string SearchText, SearchFlags Flags, bool InvalidatePreviousResults)? NextSearch;
    protected (string SearchText, SearchFlags Flags)? LastCompletedSearch;
    public struct TreeNodeState
    {
      public string Name { get; }
      public bool IsExpanded { get; }
      public List<TreeNodeState> Children { get; }

      public TreeNodeState(string name, bool isExpanded, List<TreeNodeState> children)
      {
        Name = name;
        IsExpanded = isExpanded;
        Children = children;
      }
    }

    public ParameterTree()
    {
      InitializeComponent();
    }

    public System.Windows.Controls.TreeViewItem SelectedTreeViewItem
    {
      get => _selectedTreeViewItem;
      protected set => _selectedTreeViewItem = value;
    }

    public virtual bool ShowChangedOnly
    {
      get => (bool)GetValue(ShowChangedOnlyProperty);
      set
      {
        SetValue(ShowChangedOnlyProperty, value);

        DoFilter(SearchTextBoxCtrl.Text, SearchOptionsCtrl.SelectedSearchFlags, true);
      }
    }

    public static readonly DependencyProperty ShowChangedOnlyProperty =
          DependencyProperty.Register("ShowChangedOnly", typeof(bool), typeof(ParameterTree), new PropertyMetadata(false, HandleShowChangedOnlyChanged));
    private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
    {
      //Prevent the tree from scrolling to an item that is already fully in view.
      try
      {
        var tvi = sender as System.Windows.Controls.TreeViewItem;
        if (tvi == null || PresentationSource.FromDependencyObject(tvi) == null)
          return;
        var treeView = typeof(System.Windows.Controls.TreeViewItem).GetProperty("ParentTreeView", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(tvi) as System.Windows.Controls.TreeView;
        var scrollViewer = treeView.Template.FindName("_tv_scrollviewer_", treeView) as System.Windows.Controls.ScrollViewer;

        Point transformedPos = tvi.TransformToAncestor(treeView).Transform(new Point(0, 0));
        double abortOffsetCorrection = transformedPos.Y;
        if (abortOffsetCorrection < 0 || (abortOffsetCorrection + tvi.ActualHeight > scrollViewer.ViewportHeight))
          return;
        if (tvi.ActualHeight > scrollViewer.ViewportHeight)
          return;

        e.Handled = true;
      }
      catch (Exception)
      {
      }
    }

    private static void HandleShowChangedOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var tree = (ParameterTree)d;

      tree.ShowChangedOnly = (bool)e.NewValue;
    }

    protected virtual void HandleSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      LastSelectedItem = e.NewValue as IBaseItemViewModel;
    }

    protected virtual void HandleSelectedFolderChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
    }

    public IBaseItemViewModel LastSelectedItem { get; protected set; }

    protected virtual void HandleDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      this._LastExpandedState = null;
      var searchText = this.SearchTextBoxCtrl.Text;
      if (string.IsNullOrWhiteSpace(searchText))
        return;
      DoFilter(searchText, this.SearchOptionsCtrl.SelectedSearchFlags, true);
    }

    private void HandleSearchTextChanged(object sender, SearchTextChangedEventArgs e)
    {
      DoFilter(e.SearchText, SearchOptionsCtrl.SelectedSearchFlags, false);
    }

    private void HandleSearchOptionChanged(object sender, RoutedEventArgs e)
    {
      DoFilter(SearchTextBoxCtrl.Text, this.SearchOptionsCtrl.SelectedSearchFlags, true);
    }

    /// <summary>
    /// Sets the visibility of all tune and pid items in the tree according to search text and options.<br></br>
    /// Items that pass the criteria are flagged visible; items that do not pass are marked invisible.
    /// If an item is a leaf and its predicate is not satisfied then it is marked invisible.<br></br>
    /// If an item is a leaf and its predicate is satisfied then it is marked visible.<br></br>
    /// If an item is not a leaf then it's visibility is updated according to its children.
    /// </summary>
    /// <param name="root"></param>
    /// <param name="tuneItemPredicate"></param>
    /// <param name="pidItemPredicate"></param>
    /// <param name="refinePreviousSearch"></param>
    protected static void ApplySearchFilter(AssetTreeItemViewModel root,
                                           Func<IBaseTuneItemViewModel, bool> tuneItemPredicate,
                                           Func<IBasePidItemViewModel, bool> pidItemPredicate,
                                           bool refinePreviousSearch)
    {
      if (root == null ||
        (refinePreviousSearch && !root.IsVisibleForSearchFilter)) return;

      //Clear node state for this node now and then reevaluate state.
      root.IsVisibleForSearchFilter = false;

      if (tuneItemPredicate != null && root.CalItems?.Any() == true)
      {
        foreach (var item in root.CalItems)
        {
          item.IsVisibleForSearchFilter = tuneItemPredicate(item);
          root.IsVisibleForSearchFilter |= item.IsVisibleForSearchFilter && item.IsVisible;   // Make sure the node is visible if any leaves are visible.
        }
      }

      if (pidItemPredicate != null && root.PidItems?.Any() == true)
      {
        foreach (var item in root.PidItems)
        {
          item.IsVisibleForSearchFilter = pidItemPredicate(item);
          root.IsVisibleForSearchFilter |= item.IsVisibleForSearchFilter;   // Make sure the node is visible if any leaves are visible.
        }
      }

      if (root.Children?.Any() == true)
      {
        foreach (var child in root.Children)
        {
          ApplySearchFilter(child, tuneItemPredicate, pidItemPredicate, refinePreviousSearch);

          root.IsVisibleForSearchFilter |= child.IsVisibleForSearchFilter;   // Node is visible if any children are visible.
        }
      }
    }

    protected void DoFilter(string searchText, SearchFlags flags, bool invalidatePreviousResults)
    {
      PowerCal.UI.AttachedProperties.TreeViewMultipleSelection.DeSelectAllItems(ParameterTreeView, null, null);

      var nameFilter = GetTuneItemSearchPredicate(searchText, flags);
      var descriptionFilter = GetPidItemSearchPredicate(searchText, flags);

      var root = _Root;
      bool bFiltered = true;

      bool bSearchTextCleared = !string.IsNullOrWhiteSpace(LastCompletedSearch?.SearchText) && string.IsNullOrWhiteSpace(searchText);
      bool bSearchStarted = (string.IsNullOrWhiteSpace(LastCompletedSearch?.SearchText)) && !string.IsNullOrWhiteSpace(searchText);

      //Apply the new filter
      if ((flags & SearchFlags.Filter) == SearchFlags.Filter)  // A filtering criteria has been selected
      {
        bool optimizePrevious = false;
        if (!invalidatePreviousResults && LastCompletedSearch != null)
        {
          var lastSearchText = LastCompletedSearch.Value.SearchText;
          var lastSearchFlags = LastCompletedSearch.Value.Flags;

          // Can only try to optimize based on the previous search if the new search
          // is more specific that the previous one.  We first check whether the previous
          // search is a substring of the new serach and also check if the search criteria
          // have changed.
          optimizePrevious = StringContainsIgnoreCase(searchText, lastSearchText) && lastSearchFlags == flags;
        }

        if (bSearchStarted && root != null)
        {
          // Backup node state because we need to toggle the node states to prevent
          // all the nodes from constantly being expanded which causes a lot of lag.
          if (_LastExpandedState == null)
          {
            _LastExpandedState = GetAllVisibleExpandedGroupNodes(root);
          }
        }
        else if (bSearchTextCleared && root != null)
        {
          if (_LastExpandedState != null && root != null && _LastExpandedState != null)
          {
            // Just collapse all and then expand only the ones that were expanded before we applied
            // the filter
            CollapseTreeViewItems(root);
            foreach (var groupNode in _LastExpandedState)
            {
              groupNode.IsExpandedNode = true;
            }

            // Clear node state since we're done filtering for now.
            _LastExpandedState = null;
          }
        }

        //We refine the search only if the previous one was completed and no state was invalidated.
        ApplySearchFilter(root, nameFilter, descriptionFilter, optimizePrevious);
      }
      else bFiltered = false;                    //No filter has been applied.

      // Apply the filter to any other data in the filtered collection view.
      if (bFiltered)
      {
        //Once we're done filtering, check if there is any matching criteria in special group.
        FilterSpecialGroups(searchText);
        RefreshTreeCollectionView();

        // Changing the filter caused everything to collapse.  Expand all folders.
        if (bSearchStarted && root != null)
        {
          ExpandTreeViewItems(root);
        }
      }
    }

    protected void RefreshTreeCollectionView()
    {
      var source = ParameterTreeView.ItemsSource as ListCollectionView;
      source?.Refresh();
    }

    /// <summary>
    /// Checks if itemVm.Name contains searchText.
    /// </summary>
    /// <param name="itemVm"></param>
    /// <param name="searchText"></param>
    /// <returns></returns>
    protected static bool NameMatchesSearchText(ITreeViewableBaseItemViewModel itemVm, string searchText) =>
      itemVm is ITreeViewableBaseItemViewModel item && item.Name != null && StringContainsIgnoreCase(item.Name, searchText);

    /// <summary>
    /// Checks if itemVm.Description contains searchText.
    /// </summary>
    /// <param name="itemVm"></param>
    /// <param name="searchText"></param>
    /// <returns></returns>
    protected static bool DescriptionMatchesSearchText(ITreeViewableBaseItemViewModel itemVm, string searchText) =>
      itemVm is ITreeViewableBaseItemViewModel item && item.Description != null && StringContainsIgnoreCase(item.Description, searchText);

    /// <summary>
    /// Performs a case-insensitive substring test.
    /// </summary>
    /// <param name="data"></param>
    /// <param name="substring"></param>
    /// <returns></returns>
    protected static bool StringContainsIgnoreCase(string data, string substring) => data.IndexOf(substring, StringComparison.CurrentCultureIgnoreCase) >= 0;

    protected static Func<ITreeViewableBaseItemViewModel, bool> GetBaseSearchPredicate(string searchText, SearchFlags searchFlags)
    {
      Func<ITreeViewableBaseItemViewModel, bool> basePredicate;
      if (string.IsNullOrEmpty(searchText))
      {
        basePredicate = (x) => true;
      }
      else if ((searchFlags & (SearchFlags.Parameters | SearchFlags.Description)) == (SearchFlags.Parameters | SearchFlags.Description))
      {
        basePredicate = (x) => NameMatchesSearchText(x, searchText) || DescriptionMatchesSearchText(x, searchText);
      }
      else if ((searchFlags & SearchFlags.Parameters) != 0)
      {
        basePredicate = (x) => NameMatchesSearchText(x, searchText);
      }
      else if ((searchFlags & SearchFlags.Description) != 0)
      {
        basePredicate = (x) => DescriptionMatchesSearchText(x, searchText);
      }
      else
      {
        basePredicate = null;
      }

      return basePredicate;
    }

    protected virtual Func<IBasePidItemViewModel, bool> GetPidItemSearchPredicate(string searchText, SearchFlags searchFlags)
    {
      if (!ShowChangedOnly)
      {
        return GetBaseSearchPredicate(searchText, searchFlags);
      }
      else
      {
        // PIDs cannot have a change state, so just set the predicate "x => false" so that PIDs will never
        // be shown when filtering for displaying changed items only.
        return (x) => false;
      }
    }

    protected virtual Func<IBaseTuneItemViewModel, bool> GetTuneItemSearchPredicate(string searchText, SearchFlags searchFlags)
    {
      Func<IBaseTuneItemViewModel, bool> nameFilter = null;
      var basePredicate = GetBaseSearchPredicate(searchText, searchFlags);

      if (ShowChangedOnly)
      {
        if (basePredicate != null)
        {
          nameFilter = (x) => x.IsChangedFromFixed && basePredicate(x);
        }
        else
        {
          nameFilter = (x) => x.IsChangedFromFixed;
        }
      }
      else
      {
        nameFilter = basePredicate;
      }

      return nameFilter;
    }

    protected virtual void FilterSpecialGroups(string searchText)
    {
    }

    #endregion

    #region Event handlers

    protected virtual void HandleTreeViewItemDoubleClick(object sender, MouseButtonEventArgs e)
    {
      e.Handled = true;   
    }

    private void HandleTreeViewItemSelected(object sender, RoutedEventArgs e)
    {
      this.SelectedTreeViewItem = (System.Windows.Controls.TreeViewItem)e.OriginalSource;
    }

    public virtual void ShowChangedParams_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = false;
    }

    public virtual void ShowChangedParams_Executed(object sender, ExecutedRoutedEventArgs e)
    {
    }

    protected virtual void HandleTreeLoaded(object sender, RoutedEventArgs e)
    {
    }

    private void CollapseTreeItem_Click(object sender, RoutedEventArgs e)
    {
      PowerCal.UI.AttachedProperties.TreeViewMultipleSelection.DeSelectAllItems(ParameterTreeView, null, null);

      if (ParameterTreeView.HasItems)
      {
        foreach (AssetTreeItemViewModel parentItem in ParameterTreeView.Items)
        {
          CollapseTreeViewItems(parentItem);
          parentItem.IsExpandedNode = true;
        }
      }
    }

    private void CollapseTreeViewItems(AssetTreeItemViewModel parentItem)
    {
      parentItem.IsExpandedNode = false;
      Parallel.ForEach(parentItem.Children, item =>
      {
        item.IsExpandedNode = false;
        if (item.Children.Any())
        {
          CollapseTreeViewItems(item);
        }
      });
    }

    private void ExpandTreeItem_Click(object sender, RoutedEventArgs e)
    {
      PowerCal.UI.AttachedProperties.TreeViewMultipleSelection.DeSelectAllItems(ParameterTreeView, null, null);

      if (ParameterTreeView.HasItems)
      {
        foreach (AssetTreeItemViewModel parentItem in ParameterTreeView.Items)
        {
          ExpandTreeViewItems(parentItem);
        }
      }
    }

    protected void ExpandTreeViewItems(AssetTreeItemViewModel parentItem)
    {
      parentItem.IsExpandedNode = true;
      Parallel.ForEach(parentItem.Children, item =>
      {
        item.IsExpandedNode = true;
        if (item.Children.Any())
        {
          ExpandTreeViewItems(item);
        }
      });
    }

    private void ParameterTreeView_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
    }

    private void ParameterTreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
    }

    private void ParameterTreeView_PreviewDragLeave(object sender, DragEventArgs e)
    {
    }

    public void ClearSearchTextbox()
    {
      SearchTextBoxCtrl.Clear();
    }
    #endregion

    #region Methods

    protected AssetTreeItemViewModel GetParent(System.Windows.Controls.TreeViewItem pItem)
    {
      var pTreeItem = GetParentTreeViewItem(pItem);
      return pTreeItem?.Header is AssetTreeItemViewModel returnItem ? returnItem : null;
    }

    protected System.Windows.Controls.TreeViewItem GetParentTreeViewItem(System.Windows.Controls.TreeViewItem pItem)
    {
      if (pItem != null)
      {
        var parent = VisualTreeHelper.GetParent(pItem);
        while (!(parent is System.Windows.Controls.TreeViewItem || parent is System.Windows.Controls.TreeView || parent == null)) parent = VisualTreeHelper.GetParent(parent);
        if (parent is System.Windows.Controls.TreeViewItem p)
          return p;
      }
      return null;
    }

    private void RestoreExpandedNodes(AssetTreeItemViewModel parentNode,
                                      bool isExpanded,
                                      List<TreeNodeState> expandedChildren)
    {
      parentNode.IsExpandedNode = isExpanded;

      foreach (var child in expandedChildren)
      {
        var matchingChild = parentNode.Items.FirstOrDefault(x => x is AssetTreeItemViewModel itemVm && itemVm.GroupName == child.Name) as AssetTreeItemViewModel;
        if (matchingChild != null)
        {
          RestoreExpandedNodes(matchingChild, child.IsExpanded, child.Children);
        }
      }
    }

    /// <summary>
    /// Expands nodes with name matching one of the nodes in the parameter. <BR/>
    /// Does not forcibly collapse any node because nodes can be expanded directly by the user and
    /// restoring state that collapses the node can cause user-expanded nodes to become unexpanded.
    /// </summary>
    /// <param name="previouslyExpandedNodes"></param>
    public void RestoreExpandedNodes(IList<TreeNodeState> previouslyExpandedNodes)
    {
      var rootDictionary = new Dictionary<string, AssetTreeItemViewModel>();
      foreach (var child in ParameterTreeView.Items)
      {
        if (child is AssetTreeItemViewModel itemVm)
        {
          rootDictionary[itemVm.GroupName] = itemVm;
        }
      }

      foreach (var item in previouslyExpandedNodes)
      {
        if (rootDictionary.ContainsKey(item.Name))
        {
          RestoreExpandedNodes(rootDictionary[item.Name], item.IsExpanded, item.Children);
        }
      }
    }

    private TreeNodeState GetExpandedNodes(AssetTreeItemViewModel parent)
    {
      var children = new List<TreeNodeState>();

      foreach (var child in parent.Items)
      {
        if (child is AssetTreeItemViewModel itemVm)
        {
          var item = GetExpandedNodes(itemVm);
          if (item.IsExpanded || item.Children.Count > 0)
          {
            children.Add(item);
          }
        }
      }

      return new TreeNodeState(parent.GroupName, parent.IsExpandedNode, children);
    }

    public List<TreeNodeState> GetExpandedNodes()
    {
      var ret = new List<TreeNodeState>();

      foreach (var child in ParameterTreeView.Items)
      {
        if (child is AssetTreeItemViewModel itemVm)
        {
          ret.Add(GetExpandedNodes(itemVm));
        }
      }

      return ret;
    }

    /// <summary>
    /// Perform a pre-order traversal of the tree and add each visible expanded group node to a list
    /// </summary>
    /// <param name="root"></param>
    /// <returns></returns>
    protected List<AssetTreeItemViewModel> GetAllVisibleExpandedGroupNodes(AssetTreeItemViewModel root)
    {
      var ret = new List<AssetTreeItemViewModel>();
      GetAllVisibleExpandedGroupNodesHelper(ret, root);
      return ret;
    }

    /// <summary>
    /// Recursively visit nodes is pre-order and adds any that are expanded and visible to a list.
    /// </summary>
    /// <param name="groups"></param>
    /// <param name="root"></param>
    protected void GetAllVisibleExpandedGroupNodesHelper(List<AssetTreeItemViewModel> groups, AssetTreeItemViewModel root)
    {
      if (root.IsExpandedNode && root.IsVisibleForSearchFilter && root.IsVisible)
      {
        groups.Add(root);
      }

      foreach (var child in root.Children)
      {
        GetAllVisibleExpandedGroupNodesHelper(groups, child);
      }
    }

    public virtual void ClearSelection()
    {
      PowerCal.UI.AttachedProperties.TreeViewMultipleSelection.DeSelectAllItems(ParameterTreeView, null, null);
    }

    #endregion

    protected virtual void CheckBox_Checked(object sender, RoutedEventArgs e)
    {

    }
  }
}
