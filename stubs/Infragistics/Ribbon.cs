// Stand-in for Infragistics' XamRibbon (InfragisticsWPF Ribbon), which no registry here serves: a menu with the
// application menu and its button tools above the ribbon's tabs, each tab's groups of tools side by side.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://infragistics.com/Ribbon", "Infragistics.Windows.Ribbon")]

namespace Infragistics.Windows.Ribbon
{
    public enum RibbonStates : long
    {
    }

    public class XamRibbon : DockPanel
    {
        private readonly Menu menu = new Menu();
        private ApplicationMenu applicationMenu;

        public XamRibbon()
        {
            SetDock(menu, Dock.Top);
            Children.Add(menu);
            Children.Add(new TabControl { ItemsSource = Tabs });
        }

        public ApplicationMenu ApplicationMenu
        {
            get { return applicationMenu; }
            set
            {
                menu.Items.Remove(applicationMenu);
                applicationMenu = value;
                menu.Items.Add(value);
            }
        }

        public ObservableCollection<RibbonTabItem> Tabs { get; } = new ObservableCollection<RibbonTabItem>();
    }

    public class ApplicationMenu : MenuItem
    {
        public ApplicationMenu()
        {
            Header = "File";
        }
    }

    public class ButtonTool : MenuItem
    {
        public string Caption
        {
            get { return Header as string; }
            set { Header = value; }
        }
    }

    [ContentProperty("RibbonGroups")]
    public class RibbonTabItem : TabItem
    {
        public RibbonTabItem()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            Content = new ItemsControl { ItemsSource = RibbonGroups, ItemsPanel = new ItemsPanelTemplate(panel) };
        }

        public ObservableCollection<RibbonGroup> RibbonGroups { get; } = new ObservableCollection<RibbonGroup>();
    }

    /// <summary>
    /// A captioned group of tools (or other controls), side by side.
    /// </summary>
    public class RibbonGroup : ToolBar
    {
        public string Caption
        {
            get { return Header as string; }
            set { Header = value; }
        }
    }
}
