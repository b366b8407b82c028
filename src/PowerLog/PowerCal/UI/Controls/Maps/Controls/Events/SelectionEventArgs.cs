/*
 * Adds the anchor index of a finished selection to routed event data; Anchor stays null unless the
 * code raising the event sets it.
 */
using System.Windows;

namespace PowerCal.UI.Controls.Maps.Controls.Events
{
    public class SelectionEventArgs : RoutedEventArgs
    {
        public int? Anchor { get; set; }

        public SelectionEventArgs() : base()
        {
        }

        public SelectionEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }

        public SelectionEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }
}
