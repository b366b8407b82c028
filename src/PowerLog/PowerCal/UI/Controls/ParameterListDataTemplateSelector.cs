using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Pids;

namespace PowerCal.UI.Controls
{
    /// <summary>
    /// This template selector allows us to set the HierarchicalDataTemplate
    /// object on an instance-by-instance basis. Folders (AssetTreeItemViewModel)
    /// use the FolderTemplate; tune items and PID items use their own templates.
    /// </summary>
    public class ParameterListDataTemplateSelector : System.Windows.Controls.DataTemplateSelector
    {
        public System.Windows.HierarchicalDataTemplate FolderTemplate { get; set; }

        public System.Windows.DataTemplate ParameterItemTemplate { get; set; }
        public System.Windows.DataTemplate PidItemTemplate { get; set; }
        public System.Windows.DataTemplate SelectablePidTemplate { get; set; }

        public override System.Windows.DataTemplate SelectTemplate(
            object item, System.Windows.DependencyObject container)
        {
            // Checked in this order; the first type that matches wins.
            if (item is IBaseTuneItemViewModel)
            {
                return ParameterItemTemplate;
            }
            else if (item is AssetTreeItemViewModel)
            {
                return FolderTemplate;
            }
            else if (item is SelectablePidItemViewModel)
            {
                return SelectablePidTemplate;
            }
            else if (item is IBasePidItemViewModel)
            {
                return PidItemTemplate;
            }

            // Items of any other type fall back to the base selector, which returns null.
            return base.SelectTemplate(item, container);
        }
    }
}
