/*
 * Collection-change event arguments that also carry a map-specific action, plus an extension that
 * reads that action back from a plain NotifyCollectionChangedEventArgs.
 */
using System.Collections;
using System.Collections.Specialized;

namespace PowerCalViewModels.Maps
{
    public class MapViewModelChangedEventArgs : NotifyCollectionChangedEventArgs
    {
        public MapViewModelChangedAction ChangeAction { get; private set; }
        /// <summary>
        /// The base class is told Add while ChangeAction is Modified. Listeners that switch on
        /// Action see Add, so they must call MapesqueAction to get Modified.
        /// </summary>
        public MapViewModelChangedEventArgs(IList items) : base(NotifyCollectionChangedAction.Add, items)
        {
            ChangeAction = MapViewModelChangedAction.Modified;
        }
    }

    public static class NotifyCollectionChangedActionExtensions
    {
        /// <summary>
        /// The cast throws InvalidCastException unless self was created as a
        /// MapViewModelChangedEventArgs.
        /// </summary>
        public static MapViewModelChangedAction MapesqueAction(this NotifyCollectionChangedEventArgs self)
        {
            return ((MapViewModelChangedEventArgs)self).ChangeAction;
        }
    }
}
