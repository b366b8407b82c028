using Ixravo.PowerCal.ViewModels.Interfaces;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace PowerCal.UI.Dialogs.SelectableItemsCollection
{
    /// <summary>
    /// A collection where ObservableCollection should fire collection changed (add/remove), but should also fire if any individual member of the collection
    /// fires an event.
    /// </summary>
    /// <typeparam name="T">Shared Interface that all members of collection should extend.</typeparam>
    public class ObservableItemObservableCollection<T> : ObservableCollection<T>, IDisposable where T : INotifyPropertyChanged
    {
        Dictionary<string, List<Action<PropertyChangedEventArgs>>> observerActions = new Dictionary<string, List<Action<PropertyChangedEventArgs>>>();

        public ObservableItemObservableCollection()
        {
        }

        public ObservableItemObservableCollection(List<T> list)
            : base(list)
        {
            observerActions = new Dictionary<string, List<Action<PropertyChangedEventArgs>>>();
            foreach (T item in list)
            {
                //registering for containing items property changed events to allow observers to be notified 
                item.PropertyChanged += this.ContainedItem_PropertyChanged;
            }
        }

        public ObservableItemObservableCollection(IEnumerable<T> collection)
            : base(collection)
        {
            observerActions = new Dictionary<string, List<Action<PropertyChangedEventArgs>>>();
            foreach (T item in collection)
            {
                //registering for containing items property changed events to allow observers to be notified 
                item.PropertyChanged += this.ContainedItem_PropertyChanged;
            }
        }

        // Any time a new item is added, we need to listen for its notifications.
        protected override void InsertItem(int index, T item)
        {
            // registering for containing items property changed events to allow observers to be notified 
            item.PropertyChanged += this.ContainedItem_PropertyChanged;
            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            // registering for containing items property changed events to allow observers to be notified
            Items[index].PropertyChanged -= this.ContainedItem_PropertyChanged;
            item.PropertyChanged += this.ContainedItem_PropertyChanged;
            base.SetItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            // cleaning up
            Items[index].PropertyChanged -= this.ContainedItem_PropertyChanged;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            // cleaning up
            foreach (var item in Items)
            {
                item.PropertyChanged -= this.ContainedItem_PropertyChanged;
            }
            base.ClearItems();
        }

        protected void AddObserver(string propertyName, Action<PropertyChangedEventArgs> action)
        {
            // Adds an observer to the collection for contained items specific property changed events
            if (!observerActions.ContainsKey(propertyName))
            {
                observerActions[propertyName] = new List<Action<PropertyChangedEventArgs>>();
            }
            observerActions[propertyName].Add(action);
        }

        protected void RemoveObserver(string propertyName, Action<PropertyChangedEventArgs> action)
        {
            // Removes an observer to the collection for contained items specific property changed events
            observerActions[propertyName].Remove(action);
        }

        private void ContainedItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (observerActions.ContainsKey(e.PropertyName))
            {
                foreach (Action<PropertyChangedEventArgs> action in observerActions[e.PropertyName])
                {
                    action(e);
                }
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            foreach (KeyValuePair<string, List<Action<PropertyChangedEventArgs>>> kvp in observerActions)
            {
                kvp.Value.Clear();
            }
        }
    }


    /// <summary>
    /// A collection derived from ObservableItemsCollection that provides additional methods to take advantage of elements that can be individually selected.
    /// </summary>
    /// <typeparam name="T">Interface that itself implements ISelectable as well as INotifyPropertyChanged.</typeparam>
    public class SelectableItemsObservableCollection<T> : ObservableItemObservableCollection<T> where T : ISelectable, INotifyPropertyChanged
    {
        // Master selection state
        private bool? _IsAllSelected;
        public bool? IsAllSelected
        {
            get { return _IsAllSelected; }
            set
            {
                _IsAllSelected = value;
                if (_IsAllSelected.HasValue)
                {
                    SetSelection(_IsAllSelected.Value);
                }
                OnPropertyChanged(nameof(IsAllSelected));
            }
        }

        // Any selected
        private bool _isAnySelected;
        public bool IsAnySelected
        {
            get { return _isAnySelected; }
            set
            {
                if (_isAnySelected != value)
                {
                    _isAnySelected = value;
                    OnPropertyChanged(nameof(IsAnySelected));
                }
            }
        }

        public SelectableItemsObservableCollection() : base()
        {
            AddObserver(nameof(ISelectable.IsSelected), IsSelectedChanged);
            _IsAllSelected = false;
        }

        public SelectableItemsObservableCollection(List<T> list) : base(list)
        {
            AddObserver(nameof(ISelectable.IsSelected), IsSelectedChanged);
            UpdateIsAllSelected();
            UpdateIsAnySelected();
        }

        public SelectableItemsObservableCollection(IEnumerable<T> collection) : base(collection)
        {
            AddObserver(nameof(ISelectable.IsSelected), IsSelectedChanged);
            UpdateIsAllSelected();
            UpdateIsAnySelected();
        }

        private bool ignoreIsSelectedChangeNotifications = false;
        private void SetSelection(bool selectAll)
        {
            ignoreIsSelectedChangeNotifications = true;
            foreach (var item in Items)
            {
                item.IsSelected = selectAll;
            }
            ignoreIsSelectedChangeNotifications = false;
            UpdateIsAnySelected();
        }
        private void IsSelectedChanged(PropertyChangedEventArgs e)
        {
            UpdateIsAllSelected();
            UpdateIsAnySelected();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            UpdateIsAllSelected();
            UpdateIsAnySelected();
        }

        private void UpdateIsAnySelected()
        {
            if (!ignoreIsSelectedChangeNotifications)
            {
                IsAnySelected = Items.Any(t => t.IsSelected);
            }
        }
        private void UpdateIsAllSelected()
        {
            if (!ignoreIsSelectedChangeNotifications)
            {
                if (Items.Count > 0)
                {
                    if (Items.All(t => t.IsSelected))
                    {
                        IsAllSelected = true;
                    }
                    else if (Items.All(t => !t.IsSelected))
                    {
                        IsAllSelected = false;
                    }
                    else
                    {
                        IsAllSelected = null;
                    }
                }
                else
                {
                    IsAllSelected = null;
                }
            }
        }
    }
}
