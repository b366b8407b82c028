/*
 * Routed event arguments that carry the double-clicked item; the item is set once at construction
 * because its setter is private.
 */
using System.Windows;

namespace PowerCal.UI.Controls
{
    public class ItemDoubleClickedEventArgs<T> : RoutedEventArgs
    {
        public ItemDoubleClickedEventArgs(T pItem, RoutedEvent pEvent) : base(pEvent)
        {
            this.DoubleClickedItem = pItem;
        }

        public T DoubleClickedItem
        {
            get;
            private set;
        }
    }
}
