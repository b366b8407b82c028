/*
 * A bounded LIFO stack backed by a linked list whose head is the top, raising CollectionChanged
 * for each push, pop, trim and clear so bound views can follow it. Push adds at the front, and
 * when Count then exceeds MaxSize it drops the oldest item from the back; lowering MaxSize drops
 * items from the back in the same way. Pop returns null instead of throwing when the stack is
 * empty. Enumeration runs from newest to oldest.
 */
using Ixravo.UI.Utils.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Ixravo.UI.Utils
{
    public class ObservableStack<T> : IEnumerable<T>, INotifyCollectionChanged, ISizableStack<T> where T : class
    {
        #region Fields

        private LinkedList<T> _dataStore;
        private int _iMaxSize;
        #endregion

        #region ctor
        public ObservableStack()
        {
            _dataStore = new LinkedList<T>();
            // The default cap is 5000 items. With MaxSize 0, every push is followed at once by the
            // removal of that same item.
            _iMaxSize = 5000;
        }
        #endregion
        #region Notification event
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        #endregion

        #region ISizableStack
        public int Count
        {
            get { return _dataStore.Count; }
        }

        public int MaxSize
        {
            get
            {
                return _iMaxSize;
            }

            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("MaxSize", value, "Value cannot be < 0");
                }

                _iMaxSize = value;

                // Trims from the back and raises one Remove per item, so 7 items with MaxSize 4
                // drops the three oldest and raises three events.
                if (_iMaxSize < _dataStore.Count)
                {
                    T poppedItem = default(T);
                    for (var x = _dataStore.Count; x > _iMaxSize; x--)
                    {
                        poppedItem = _dataStore.Last.Value;
                        _dataStore.RemoveLast();
                        Notify(NotifyCollectionChangedAction.Remove, poppedItem);
                    }
                }
            }
        }

        public virtual void Push(T pItem)
        {
            _dataStore.AddFirst(pItem);
            // Add is raised before any overflow trim, so a listener on a full stack briefly sees
            // MaxSize + 1 items.
            Notify(NotifyCollectionChangedAction.Add, pItem);
            if (_dataStore.Count > _iMaxSize)
            {
                T poppedItem = _dataStore.Last.Value;
                _dataStore.RemoveLast();

                //Register changed event
                Notify(NotifyCollectionChangedAction.Remove, poppedItem);
            }
        }

        public virtual T Pop()
        {
            if (_dataStore.Count == 0)
                return default(T);

            // Pop reports index 0 in its Remove event because the head is the top, while the trim
            // paths report no index.
            T head = _dataStore.First.Value;
            _dataStore.RemoveFirst();

            //Register changed event
            Notify(NotifyCollectionChangedAction.Remove, head, 0);
            return head;
        }

        public virtual void Clear()
        {
            _dataStore.Clear();
            // Clear raises a single Reset instead of one Remove per item.
            Notify(NotifyCollectionChangedAction.Reset);
        }

        private void Notify(NotifyCollectionChangedAction action)
        {
            Notify(new NotifyCollectionChangedEventArgs(action));
        }

        private void Notify(NotifyCollectionChangedAction action, T item)
        {
            Notify(new NotifyCollectionChangedEventArgs(action, item));
        }

        private void Notify(NotifyCollectionChangedAction action, T item, int position)
        {
            Notify(new NotifyCollectionChangedEventArgs(action, item, position));
        }

        private void Notify(NotifyCollectionChangedEventArgs args)
        {
            CollectionChanged?.Invoke(this, args);
        }
        #endregion

        #region IEnumerable
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return _dataStore.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _dataStore.GetEnumerator();
        }
        #endregion


    }
}
