/*
 * A bounded LIFO stack without notifications, where the linked list's head is the top. Push evicts
 * the oldest item from the back once Count exceeds MaxSize, and Pop returns null when the stack is
 * empty. The cap defaults to int.MaxValue, so the stack is unbounded unless MaxSize is set.
 */
using Ixravo.UI.Utils.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ixravo.UI.Utils
{
    public class SizableStack<T> : ISizableStack<T> where T : class
    {

        #region Fields

        private int _iMaxSize;
        private LinkedList<T> _dataStore;
        #endregion

        #region ctor
        public SizableStack()
        {
            _iMaxSize = Int32.MaxValue;
            _dataStore = new LinkedList<T>();
        }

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
                    throw new ArgumentOutOfRangeException("MaxSize", value, "Value cannot be < 0");

                _iMaxSize = value;
                // Lowering the cap drops the oldest items at once, so 10 items with MaxSize 3
                // keeps the 3 newest; negative values throw.
                while (_dataStore.Count > _iMaxSize)
                {
                    _dataStore.RemoveLast();
                }
            }
        }

        public void Clear()
        {
            _dataStore.Clear();
        }

        public T Pop()
        {
            if (_dataStore.Count == 0)
                return default(T);

            T head = _dataStore.First.Value;
            _dataStore.RemoveFirst();
            return head;
        }

        public void Push(T item)
        {
            _dataStore.AddFirst(item);

            // The setter keeps Count at or below the cap, so a single push can exceed it by only
            // one and one eviction is enough.
            if (_dataStore.Count > _iMaxSize)
            {
                _dataStore.RemoveLast();
            }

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
