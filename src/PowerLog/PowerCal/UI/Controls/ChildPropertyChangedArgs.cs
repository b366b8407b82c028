/*
 * Routed event arguments that add nothing beyond the event and source passed to the base.
 */
using System.Windows;

namespace PowerCal.UI.Controls
{
    class ChildPropertyChangedArgs : RoutedEventArgs
    {
        public ChildPropertyChangedArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }
}
