/*
 * Routed event data for SearchTextChanged, holding the text box's text captured when the event was
 * raised.
 */
using System;
using System.Windows;

namespace PowerCal.UI.Controls
{
    public class SearchTextChangedEventArgs : RoutedEventArgs
    {
        public SearchTextChangedEventArgs(String psSearchText, RoutedEvent pEvent) : base(pEvent)
        {
            SearchText = psSearchText;
        }

        public String SearchText { get; private set; }
    }
}
