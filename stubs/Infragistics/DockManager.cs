// Stand-in for Infragistics' XamDockManager (InfragisticsWPF DockManager), which no registry here serves: plain WPF
// panels and tabs with the panes, layout and close members that the XAML and code use. Panes dock on the left of the
// content; a saved layout is the list of its content panes, and loading one reads it and leaves the panes as they are.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml.Linq;
using Infragistics.Windows.DockManager.Events;

[assembly: XmlnsDefinition("http://infragistics.com/DockManager", "Infragistics.Windows.DockManager")]

namespace Infragistics.Windows.DockManager
{
    public enum InitialPaneLocation
    {
        DockedLeft
    }

    public enum PaneNavigationOrder
    {
        VisibleOrder
    }

    public enum PaneCloseAction
    {
        HidePane,
        RemovePane
    }

    public static class ContentPaneCommands
    {
        public static readonly RoutedCommand Close = new RoutedCommand("Close", typeof(ContentPaneCommands));
    }

    [ContentProperty("Content")]
    public class XamDockManager : DockPanel
    {
        public static readonly DependencyProperty InitialLocationProperty =
            DependencyProperty.RegisterAttached("InitialLocation", typeof(InitialPaneLocation), typeof(XamDockManager), new PropertyMetadata(InitialPaneLocation.DockedLeft));

        private object content;

        public XamDockManager()
        {
            Panes.CollectionChanged += (s, e) => PlacePanes();
        }

        public static InitialPaneLocation GetInitialLocation(DependencyObject element)
        {
            return (InitialPaneLocation)element.GetValue(InitialLocationProperty);
        }

        public static void SetInitialLocation(DependencyObject element, InitialPaneLocation value)
        {
            element.SetValue(InitialLocationProperty, value);
        }

        public ObservableCollection<SplitPane> Panes { get; } = new ObservableCollection<SplitPane>();

        public object Content
        {
            get { return content; }
            set
            {
                content = value;
                PlacePanes();
            }
        }

        /// <summary>
        /// The content panes of the docked panes, then those of the content.
        /// </summary>
        public IEnumerable<ContentPane> GetPanes(PaneNavigationOrder order)
        {
            return Panes.Cast<object>().Append(content).SelectMany(ContentPanesOf).ToList();
        }

        public string SaveLayout()
        {
            return new XElement("xamDockManager",
                GetPanes(PaneNavigationOrder.VisibleOrder).Select(p => new XElement("contentPane", new XAttribute("name", p.Name ?? string.Empty)))).ToString();
        }

        public void LoadLayout(Stream stream)
        {
            XDocument.Load(stream);
        }

        public void LoadLayout(string layout)
        {
            XDocument.Parse(layout);
        }

        private void PlacePanes()
        {
            Children.Clear();
            foreach (var pane in Panes)
            {
                SetDock(pane, Dock.Left);
                Children.Add(pane);
            }
            if (content is UIElement element)
            {
                Children.Add(element);
            }
        }

        private static IEnumerable<ContentPane> ContentPanesOf(object pane)
        {
            switch (pane)
            {
                case ContentPane contentPane:
                    return new[] { contentPane };
                case SplitPane splitPane:
                    return splitPane.Panes.SelectMany(ContentPanesOf);
                case TabGroupPane tabGroupPane:
                    return tabGroupPane.Items.Cast<object>().SelectMany(ContentPanesOf);
                case DocumentContentHost host:
                    return host.Panes.SelectMany(ContentPanesOf);
                default:
                    return Enumerable.Empty<ContentPane>();
            }
        }
    }

    /// <summary>
    /// Panes side by side, the last one filling the rest.
    /// </summary>
    [ContentProperty("Panes")]
    public class SplitPane : DockPanel
    {
        public SplitPane()
        {
            Panes.CollectionChanged += (s, e) => PaneHost.Mirror(Children, e);
        }

        public ObservableCollection<FrameworkElement> Panes { get; } = new ObservableCollection<FrameworkElement>();
    }

    [ContentProperty("Panes")]
    public class DocumentContentHost : DockPanel
    {
        public DocumentContentHost()
        {
            Panes.CollectionChanged += (s, e) => PaneHost.Mirror(Children, e);
        }

        public ObservableCollection<SplitPane> Panes { get; } = new ObservableCollection<SplitPane>();
    }

    internal static class PaneHost
    {
        /// <summary>
        /// Keeps a panel's children in step with its pane collection.
        /// </summary>
        public static void Mirror(UIElementCollection children, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                children.Clear();
            }
            foreach (UIElement pane in e.OldItems ?? new UIElement[0])
            {
                children.Remove(pane);
            }
            int index = e.NewStartingIndex;
            foreach (UIElement pane in e.NewItems ?? new UIElement[0])
            {
                DockPanel.SetDock(pane, Dock.Left);
                children.Insert(index++, pane);
            }
        }
    }

    /// <summary>
    /// Tabs of content panes, each tab headed by its pane's header.
    /// </summary>
    public class TabGroupPane : TabControl
    {
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is PaneTabItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new PaneTabItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (element is PaneTabItem tab && item is ContentPane pane)
            {
                tab.Pane = pane;
                tab.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("Header") { Source = pane });
            }
        }
    }

    public class PaneTabItem : TabItem
    {
        public ContentPane Pane { get; internal set; }
    }

    public class ContentPane : HeaderedContentControl
    {
        public ContentPane()
        {
            CommandBindings.Add(new CommandBinding(ContentPaneCommands.Close, (s, e) => Close()));
        }

        public event EventHandler<PaneClosingEventArgs> Closing;

        public PaneCloseAction CloseAction { get; set; }

        public string SerializationId { get; set; }

        public void Activate()
        {
            if (Parent is Selector selector)
            {
                selector.SelectedItem = this;
            }
            Focus();
        }

        /// <summary>
        /// Executes a pane command; true when it could be.
        /// </summary>
        public bool ExecuteCommand(RoutedCommand command)
        {
            if (!command.CanExecute(null, this))
            {
                return false;
            }
            command.Execute(null, this);
            return true;
        }

        private void Close()
        {
            var closing = new PaneClosingEventArgs();
            Closing?.Invoke(this, closing);
            if (closing.Cancel)
            {
                return;
            }
            if (CloseAction == PaneCloseAction.HidePane)
            {
                Visibility = Visibility.Collapsed;
            }
            else if (Parent is ItemsControl itemsControl)
            {
                itemsControl.Items.Remove(this);
            }
            else if (Parent is SplitPane splitPane)
            {
                splitPane.Panes.Remove(this);
            }
        }
    }
}

namespace Infragistics.Windows.DockManager.Events
{
    public class PaneClosingEventArgs : System.ComponentModel.CancelEventArgs
    {
    }
}
