/*
 * Template selector that returns null for every item, whether the item is null or not, so no
 * template is ever chosen.
 */
using System.Windows;
using System.Windows.Controls;

namespace PowerCal.UI.Controls.Maps.Selectors
{
    internal class MapOverlayContentSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
            {
                return null;
            }

            var type = item.GetType();

            return null;
        }
    }
}
