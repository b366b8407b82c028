/*
 * Picks a tab's data template: the collection view's new-item placeholder gets the add-tab
 * template; every other item gets the controller template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PowerCal.UI.Dialogs.DataTemplates
{
    public class TabTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ControllerTemplate { get; set; }
        public DataTemplate AddTabTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return item == CollectionView.NewItemPlaceholder ? AddTabTemplate : ControllerTemplate;
        }
    }

}
