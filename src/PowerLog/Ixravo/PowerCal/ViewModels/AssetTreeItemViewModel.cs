/*
 * A tree node view model that holds child nodes, calibration (tune) items and pid items, and rolls
 * up their IsDirty, IsChangedFromFixed, HasFixedCalItemErrors, IsEnabled and IsVisible flags into
 * its own. The Add overloads subscribe to each item's change events. The handlers set a flag to
 * true at once when the changed item has it set, and otherwise re-scan the cal items and child
 * nodes. Child nodes raise PropertyChanged through the same setters, so a change climbs through
 * every ancestor that added the node with Add. IsSelected and SelectedItemCount are derived from
 * the leaf pid items. Notifications raised while PropertyChangeNotificationSuspended is true are
 * queued and raised once when it is cleared, and CleanUp removes the subscriptions recursively.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.Utils;

namespace Ixravo.PowerCal.ViewModels
{
 /// <summary>
 /// Model for the tree view
 /// </summary>
 public class AssetTreeItemViewModel : ITreeViewableBaseItemViewModel
 {
  /// <summary>
  /// Names of the properties raised while notifications were suspended. A set is used, so each name
  /// is raised only once on resume however often it was queued, and no order is kept.
  /// </summary>
  private HashSet<string> suspendedNotificationList;

  private bool _bIsDirty;
  private bool _bIsChangedFromFixed;
  private bool _HasFixedCalItemErrors;
  private bool _IsEnabled;
  private string _sGroupName;
  private ObservableCollection<IBasePidItemViewModel> _pidItemsList;
  private ObservableCollection<IBaseTuneItemViewModel> _calItemsList;
  /// <summary>
  /// Within this class it is filled only by Add(AssetTreeItemViewModel), which also subscribes to
  /// the child's events; a node put into the list directly is not watched by this node.
  /// </summary>
  public ObservableCollection<AssetTreeItemViewModel> _childrenList;
  private bool _bIsVisible;
  private bool _bIsExpandedNode;
  private string _sToolTip;
  private bool _bIsRootNode;
  private bool _propertyChangeNoticationSuspended;
  public bool IsVisibleForSearchFilter { get; set; } = true;

  /// <summary>
  /// Every flag starts false except IsVisible and IsEnabled, which start true. IsRootNode is set
  /// through the field, so construction raises no notification.
  /// </summary>
  public AssetTreeItemViewModel(bool pbIsRootNode = false )
  {
   _pidItemsList = new ObservableCollection<IBasePidItemViewModel>();
   _calItemsList = new ObservableCollection<IBaseTuneItemViewModel>();
   _childrenList = new ObservableCollection<AssetTreeItemViewModel>();
   _bIsVisible = true;
   _IsEnabled = true;
   _bIsRootNode = pbIsRootNode;
   suspendedNotificationList = new HashSet<string>();
   SelectedItems = new ObservableCollection<object>();
  }

  public bool IsDirty
  {
      get => _bIsDirty;
      set
      {
          if ( _bIsDirty != value )
          {
              _bIsDirty = value;
              NotifyPropertyChanged( "IsDirty" );
          }
      }
  }

  public bool IsChangedFromFixed
  {
      get => _bIsChangedFromFixed;
      set
      {
          if ( _bIsChangedFromFixed != value )
          {
              _bIsChangedFromFixed = value;
              NotifyPropertyChanged( "IsChangedFromFixed" );
          }
      }
  }

  public bool HasFixedCalItemErrors
  {
   get => _HasFixedCalItemErrors;
   set
   {
    if (_HasFixedCalItemErrors != value)
    {
     _HasFixedCalItemErrors = value;
     NotifyPropertyChanged("HasFixedCalItemErrors");
    }
   }
  }

  public bool IsEnabled
  {
   get => _IsEnabled;
   set
   {
    if (_IsEnabled != value)
    {
     _IsEnabled = value;
     NotifyPropertyChanged("IsEnabled");
    }
   }
  }

  /// <summary>
  /// Name (used for sorting)
  /// </summary>
  public string Name => GroupName + UiAutomationStrings.TreeItemGroup;

  public string Description => "";



  /// <summary>
  /// Logical grouping
  /// </summary>
  public string GroupName
  {
      get => _sGroupName;
      set
      {
          if ( _sGroupName != value )
          {
              _sGroupName = value;
              NotifyPropertyChanged( "GroupName" );
              // Name is built from GroupName, so its listeners must hear of the change too.
              NotifyPropertyChanged( "Name" );
          }
      }
  }

  /// <summary>
  /// List of Pid items for the parameter group
  /// </summary>
  public ObservableCollection<IBasePidItemViewModel> PidItems => _pidItemsList;

  /// <summary>
  /// List of calibration items for the parameter group
  /// </summary>
  public IReadOnlyList<IBaseTuneItemViewModel> CalItems => _calItemsList;

  /// <summary>
  /// List of childs for the parameter group
  /// </summary>
  public IReadOnlyList<AssetTreeItemViewModel> Children
  {
   get
   {
    return _childrenList;
   }
  }

  /// <summary>
  /// Enumeration of the child asset items, the calibration items and the pid items
  /// for this asset tree item.
  /// </summary>
  public IEnumerable<ITreeViewableBaseItemViewModel> Items
  {
   get
   {
    // The sequence is lazy and yields child nodes first, then cal items, then pid items, reading
    // the lists at enumeration time rather than at the time of the call.
    foreach ( var child in _childrenList )
    {
     yield return child;
    }
    foreach ( var calItem in _calItemsList )
    {
     yield return calItem;
    }
    foreach ( var pidItem in _pidItemsList )
    {
     yield return pidItem;
    }
   }
  }

  public bool IsVisible
  {
      get => _bIsVisible;
      set
      {
          if ( _bIsVisible != value )
          {
              _bIsVisible = value;
              NotifyPropertyChanged( "IsVisible" );
          }
      }
  }

  /// <summary>
  /// Whether or not the item's pid items are selected for graphing.
  /// </summary>
  public bool IsSelected
  {
   get
   {
    // For a node with children this looks only at the leaf pid items of its subtree and not at its
    // own PidItems; with nothing to look at it is false.
    return GetSelectablePidNodes().Any(c => c.IsSelected);
   }
   // Selection is derived, so it has to be changed on the pid items themselves.
   set => throw new NotSupportedException();
  }

  public bool IsExpandedNode
  {
      get => _bIsExpandedNode;
      set
      {
          if ( _bIsExpandedNode != value )
          {
              _bIsExpandedNode = value;
              NotifyPropertyChanged( "IsExpandedNode" );
              // Expanding also raises IsSelected, so bindings re-query the derived selection
              // state.
              NotifyPropertyChanged( "IsSelected" );
          }
      }
  }

  public string ToolTip
  {
      get => _sToolTip;
      set
      {
          if ( _sToolTip != value )
          {
              _sToolTip = value;
              NotifyPropertyChanged( "ToolTip" );
          }
      }
  }

  public bool IsRootNode
  {
      get => _bIsRootNode;
      set
      {
          if ( _bIsRootNode != value )
          {
              _bIsRootNode = value;
              NotifyPropertyChanged( "IsRootNode" );
          }
      }
  }


  /// <summary>
  /// Should be considered a temporary property to help inhibit performance hits whenever
  /// performing massive add/remove operations in bulk on an Tree View.
  /// </summary>
  public bool PropertyChangeNotificationSuspended
  {
      get => _propertyChangeNoticationSuspended;
      set
      {
          if ( _propertyChangeNoticationSuspended != value )
          {
              _propertyChangeNoticationSuspended = value;
              // Setting the flag to true only starts queuing. Clearing it raises each queued name
              // once, then empties the set.
              if ( !_propertyChangeNoticationSuspended )
              {
                  foreach ( string call in suspendedNotificationList )
                  {
                      NotifyPropertyChanged( call );
                  }
                  suspendedNotificationList.Clear();
              }
          }
      }
  }
  public IList<object> SelectedItems { get; set; }
  /// <summary>
  /// Counts selected leaf pid items across the subtree; for example, two children with three pid
  /// items each, two of them selected, give 2.
  /// </summary>
  public int SelectedItemCount => GetSelectablePidNodes().OfType<IBasePidItemViewModel>().Where(p => p.IsSelected).Count();


  /// <summary>
  /// Subscribes before adding, then ORs the child's IsChangedFromFixed, IsEnabled and IsVisible
  /// into this node; IsDirty and HasFixedCalItemErrors are not merged here. A node whose IsVisible
  /// was false becomes visible on gaining a visible child.
  /// </summary>
  public void Add(AssetTreeItemViewModel pItem)
  {
   pItem.PropertyChanged += HandleAssetTreeItemPropertyChanged;
   _childrenList.Add(pItem);
   IsChangedFromFixed = IsChangedFromFixed || pItem.IsChangedFromFixed;
   IsEnabled = IsEnabled || pItem.IsEnabled;
   IsVisible = IsVisible || pItem.IsVisible;
  }

  public void Add(IBaseTuneItemViewModel pItem)
  {
    // Both events are watched. TuneValueChanged re-evaluates four flags together, while
    // PropertyChanged re-evaluates only the flag it names.
    pItem.TuneValueChanged += HandleChildTuneValueChanged;
    pItem.PropertyChanged += HandleChildPropertyChanged;
    _calItemsList.Add(pItem);
    IsChangedFromFixed = IsChangedFromFixed || pItem.IsChangedFromFixed;
    IsEnabled = IsEnabled || pItem.IsEnabled;
    IsVisible = IsVisible || pItem.IsVisible;
  }

  public void Add(IBasePidItemViewModel pidItem)
  {
   // Pid items affect only the selection state, not any of the rolled-up flags.
   pidItem.PropertyChanged += PidItem_PropertyChanged;
   _pidItemsList.Add(pidItem);
  }

  private void PidItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
  {
   if(e.PropertyName == "IsSelected")
   {
    // Forwarding these lets the parent node's HandleAssetTreeItemPropertyChanged pass them further
    // up.
    NotifyPropertyChanged("IsSelected");
    NotifyPropertyChanged(nameof(SelectedItemCount));
   }
  }

  /// <summary>
  /// Re-evaluates IsDirty, IsChangedFromFixed, IsEnabled and IsVisible, but not
  /// HasFixedCalItemErrors. A set flag on the sender gives true without a scan; a cleared one needs
  /// a full scan, because another item may still hold it. For example, with two dirty cal items and
  /// one saved, the scan finds the other and IsDirty stays true.
  /// </summary>
  private void HandleChildTuneValueChanged(object sender
   , PropertyChangedEventArgs e)
  {
   if (sender is IBaseTuneItemViewModel baseItem)
   {
    if (baseItem.IsDirty)
    {
     IsDirty = true;
    }
    else
    {
     IsDirty = AreAnyChildItemsDirty();
    }

    if ( baseItem.IsChangedFromFixed )
    {
     IsChangedFromFixed = true;
    }
    else
    {
     IsChangedFromFixed = AreAnyChangedFromFixed();
    }

    if (baseItem.IsEnabled)
    {
     IsEnabled = true;
    }
    else
    {
     IsEnabled = AreAnyChildItemsEnabled();
    }

    if (baseItem.IsVisible)
    {
     IsVisible = true;
    }
    else
    {
     IsVisible = AreAnyChildItemsVisible();
    }
   }
  }

  /// <summary>
  /// Dispatches on the property name and re-evaluates only that flag; names that are not matched
  /// are ignored.
  /// </summary>
  private void HandleChildPropertyChanged( object sender, PropertyChangedEventArgs e )
  {
   if ( sender is IBaseTuneItemViewModel baseItem )
   {
    if ( e.PropertyName == "IsDirty" )
    {
     if ( baseItem.IsDirty )
     {
      IsDirty = true;
     }
     else
     {
      IsDirty = AreAnyChildItemsDirty();
     }

     return;
    }

    if ( e.PropertyName == "IsChangedFromFixed" )
    {
     if ( baseItem.IsChangedFromFixed )
     {
      IsChangedFromFixed = true;
     }
     else
     {
      IsChangedFromFixed = AreAnyChangedFromFixed();
     }

     return;
    }

    if (e.PropertyName == "HasFixedCalItemErrors")
    {
     if (baseItem.HasFixedCalItemErrors)
     {
      HasFixedCalItemErrors = true;
     }
     else
     {
      HasFixedCalItemErrors = AnyFixedItemsContainErrors();
     }

     return;
    }

    if ( e.PropertyName == "IsEnabled" )
    {
     if ( baseItem.IsEnabled )
     {
      IsEnabled = true;
     }
     else
     {
      IsEnabled = AreAnyChildItemsEnabled();
     }

     return;
    }

    if ( e.PropertyName == "IsVisible" )
    {
     if ( baseItem.IsVisible )
     {
      IsVisible = true;
     }
     else
     {
      IsVisible = AreAnyChildItemsVisible();
     }
    }
   }
  }

  /// <summary>
  /// Same roll-up as for cal items, but for child nodes. IsSelected and SelectedItemCount are also
  /// re-raised under the same name, so selection changes reach the root.
  /// </summary>
  private void HandleAssetTreeItemPropertyChanged(object sender,
   PropertyChangedEventArgs e)
  {
   if (sender is AssetTreeItemViewModel baseItem)
   {
    if (e.PropertyName == "IsDirty")
    {
     if (baseItem.IsDirty)
     {
      IsDirty = true;
     }
     else
     {
      IsDirty = AreAnyChildItemsDirty();
     }

     return;
    }

    if (e.PropertyName == "IsChangedFromFixed")
    {
     if (baseItem.IsChangedFromFixed)
     {
      IsChangedFromFixed = true;
     }
     else
     {
      IsChangedFromFixed = AreAnyChangedFromFixed();
     }

     return;
    }

    if (e.PropertyName == "HasFixedCalItemErrors")
    {
     if (baseItem.HasFixedCalItemErrors)
     {
      HasFixedCalItemErrors = true;
     }
     else
     {
      HasFixedCalItemErrors = AnyFixedItemsContainErrors();
     }

     return;
    }

    if (e.PropertyName == "IsEnabled")
    {
     if (baseItem.IsEnabled)
     {
      IsEnabled = true;
     }
     else
     {
      IsEnabled = AreAnyChildItemsEnabled();
     }

     return;
    }

    if (e.PropertyName == "IsVisible")
    {
     if (baseItem.IsVisible)
     {
      IsVisible = true;
     }
     else
     {
      IsVisible = AreAnyChildItemsVisible();
     }

     return;
    }

    if (e.PropertyName == "IsSelected")
    {
     NotifyPropertyChanged(e.PropertyName);
     return;
    }
    if (e.PropertyName == nameof(SelectedItemCount))
    {
     NotifyPropertyChanged(e.PropertyName);
    }
   }
  }

  /// <summary>
  /// Scans the cal items, then the child nodes, and stops at the first dirty one; pid items are not
  /// consulted, and an empty node gives false.
  /// </summary>
  private bool AreAnyChildItemsDirty()
  {
   int listIterator = 0;
   var listCount = _calItemsList.Count;

   for ( listIterator = 0; listIterator < listCount; ++listIterator )
   {
    var item = CalItems[listIterator];
    if ( item.IsDirty )
    {
     return true;
    }
   }

   listCount = _childrenList.Count;
   for ( listIterator = 0; listIterator < listCount; ++listIterator )
   {
    var item = Children[listIterator];
    if ( item.IsDirty )
    {
     return true;
    }
   }

   return false;
  }

  /// <summary>
  /// Same scan as AreAnyChildItemsDirty, for IsChangedFromFixed.
  /// </summary>
  private bool AreAnyChangedFromFixed()
  {
   int listIterator = 0;
   var listCount = _calItemsList.Count;

   for ( listIterator = 0; listIterator < listCount; ++listIterator )
   {
    var item = CalItems[listIterator];
    if ( item.IsChangedFromFixed )
    {
     return true;
    }
   }

   listCount = _childrenList.Count;
   for ( listIterator = 0; listIterator < listCount; ++listIterator )
   {
    var item = Children[listIterator];
    if ( item.IsChangedFromFixed )
    {
     return true;
    }
   }

   return false;
  }

  /// <summary>
  /// Same scan, for HasFixedCalItemErrors; the cal items report their own errors and the child
  /// nodes report their rolled-up value.
  /// </summary>
  private bool AnyFixedItemsContainErrors()
  {
   int listIterator = 0;
   var listCount = _calItemsList.Count;

   for ( listIterator = 0; listIterator < listCount; ++listIterator )
   {
    var item = CalItems[listIterator];
    if ( item.HasFixedCalItemErrors )
    {
     return true;
    }
   }

   listCount = _childrenList.Count;
   for ( listIterator = 0; listIterator < listCount; ++listIterator )
   {
    var item = Children[listIterator];
    if ( item.HasFixedCalItemErrors )
    {
     return true;
    }
   }

   return false;
  }

  /// <summary>
  /// An empty node gives false, so when the last enabled item is disabled the node turns disabled
  /// even though it started enabled.
  /// </summary>
  private bool AreAnyChildItemsEnabled()
  {
   int listIterator = 0;
   var listCount = _calItemsList.Count;

   for ( listIterator = 0; listIterator < listCount; ++listIterator )
   {
    var item = CalItems[listIterator];
    if ( item.IsEnabled )
    {
     return true;
    }
   }

   listCount = _childrenList.Count;
   for ( listIterator = 0; listIterator < listCount; ++listIterator )
   {
    var item = Children[listIterator];
    if ( item.IsEnabled )
    {
     return true;
    }
   }

   return false;
  }

  /// <summary>
  /// Same scan, for IsVisible; as with IsEnabled, a node with no visible items becomes invisible.
  /// </summary>
  private bool AreAnyChildItemsVisible()
  {
   int listIterator = 0;
   var listCount = _calItemsList.Count;

   for ( listIterator = 0; listIterator < listCount; ++listIterator )
   {
    var item = CalItems[listIterator];
    if ( item.IsVisible )
    {
     return true;
    }
   }

   listCount = _childrenList.Count;
   for ( listIterator = 0; listIterator < listCount; ++listIterator )
   {
    var item = Children[listIterator];
    if ( item.IsVisible )
    {
     return true;
    }
   }

   return false;
  }

  private IEnumerable<IBasePidItemViewModel> GetSelectablePidNodes()
  {
   // Recurses: a node with any children ignores its own PidItems. For example, a root with leaf
   // children A (pids p1, p2) and B (no pids) yields p1 and p2.
   return Children.Any() ? Children.SelectMany(c => c.GetSelectablePidNodes())
    : PidItems;
  }

  /// <summary>
  /// Removes the subscriptions made by the Add overloads and recurses into child nodes. The lists
  /// are not cleared, so the items stay but their changes no longer propagate.
  /// </summary>
  public void CleanUp()
  {
   try
   {
    foreach (var entry in CalItems)
    {
     entry.PropertyChanged -= HandleChildPropertyChanged;
     entry.TuneValueChanged -= HandleChildTuneValueChanged;
    }

    foreach (var entry in PidItems)
    {
     entry.PropertyChanged -= PidItem_PropertyChanged;
    }

    foreach (var entry in Children)
    {
     entry.PropertyChanged -= HandleAssetTreeItemPropertyChanged;
     entry.CleanUp();
    }
   }
   catch
   {
    //Don't fail on cleanup.
   }
  }

  public void Dispose()
  {
  }


  /// <summary>
  /// Starting with an empty delegate means raising the event needs no null check.
  /// </summary>
  public event PropertyChangedEventHandler PropertyChanged = delegate { };

  protected void NotifyPropertyChanged( string psProperty )
  {
      // While suspended, only the name is recorded; PropertyChangeNotificationSuspended raises it
      // later.
      if ( PropertyChangeNotificationSuspended )
   {
    suspendedNotificationList.Add(psProperty);
    return;
   }
      this.PropertyChanged( this, new PropertyChangedEventArgs( psProperty ) );
  }
 }
}
