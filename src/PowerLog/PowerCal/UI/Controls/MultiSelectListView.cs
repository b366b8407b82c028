/*
 * A ListView that wraps each item in a ListViewItemEx container instead of the standard
 * ListViewItem.
 */
using System.Windows;
using System.Windows.Controls;

namespace PowerCal.UI.Controls
{
    public class MultiSelectListView : ListView
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListViewItemEx() as DependencyObject;
        }
    }
}
