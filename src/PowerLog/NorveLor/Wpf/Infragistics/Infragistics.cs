/*
 * Extension methods that find and insert panes in an Infragistics dock manager layout. The
 * FindByName overloads search by element name depth first: each checks its own element, then its
 * direct children, and then recurses into nested split panes and tab groups. The dock manager
 * overload searches its docked panes first and then its content. Insert uses that search to find a
 * named split pane or tab group and places a content pane at a given position in it.
 */
using System.Linq;
using Infragistics.Windows.DockManager;

namespace NorveLor.Wpf.Infragistics
{
    public static class Extensions
    {
        /// <summary>
        /// Retrieve the contentPane that holds the dataContext
        /// </summary>
        public static ContentPane GetContentPane(this XamDockManager xamDockManager, object dataContext)
        {
            // DataContext is compared by reference, and null is returned when no visible pane
            // holds the given object.
            return xamDockManager.GetPanes(PaneNavigationOrder.VisibleOrder).FirstOrDefault(p => p.DataContext == dataContext);
        }

        /// <summary>
        /// Finds a pane by its name in the ContentPane/TabGroup
        /// </summary>
        public static object FindByName(this TabGroupPane tabGroupPane, string name)
        {
            if (tabGroupPane.Name.Equals(name))
            {
                return tabGroupPane;
            }

            // Only direct ContentPane children are checked, with no recursion below the tab group.
            var contentPane = tabGroupPane.Items.OfType<ContentPane>().FirstOrDefault(p => p.Name.Equals(name));
            if (contentPane != null)
            {
                return contentPane;
            }

            return null;
        }

        /// <summary>
        /// Finds a pane by its name in the SplitPane
        /// </summary>
        public static object FindByName(this SplitPane splitPane, string name)
        {
            if (splitPane.Name.Equals(name))
            {
                return splitPane;
            }

            // Direct children are checked before any recursion, so a shallow match wins over a
            // deeper pane with the same name.
            var paneElement = splitPane.Panes.FirstOrDefault(p => p.Name.Equals(name));
            if (paneElement != null)
            {
                return paneElement;
            }

            foreach (var pane in splitPane.Panes)
            {
                var childSplitPane = pane as SplitPane;
                if (childSplitPane != null)
                {
                    var child = FindByName(childSplitPane, name);
                    if (child != null)
                    {
                        return child;
                    }
                    // Skips the tab group test for a pane that has already been searched as a
                    // SplitPane.
                    continue;
                }

                var tabGroupPanePane = pane as TabGroupPane;
                if (tabGroupPanePane != null)
                {
                    var child = FindByName(tabGroupPanePane, name);
                    if (child != null)
                    {
                        return child;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a pane by its name in the DocumentContentHost
        /// </summary>
        public static object FindByName(this DocumentContentHost documentContentHost, string name)
        {
            if (documentContentHost.Name.Equals(name))
            {
                return documentContentHost;
            }

            var paneElement = documentContentHost.Panes.FirstOrDefault(p => p.Name.Equals(name));
            if (paneElement != null)
            {
                return paneElement;
            }

            // Each host pane goes to the SplitPane overload, which repeats the name check above
            // before it searches deeper.
            foreach (var pane in documentContentHost.Panes)
            {
                if (pane != null)
                {
                    var child = FindByName(pane, name);
                    if (child != null)
                    {
                        return child;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds a pane by its name in the XamDockManager
        /// </summary>
        public static object FindByName(this XamDockManager xamDockManager, string name)
        {
            if (xamDockManager.Name.Equals(name))
            {
                return xamDockManager;
            }

            // The foreach casts every entry of Panes to SplitPane, so an entry of any other type
            // throws InvalidCastException.
            foreach (SplitPane pane in xamDockManager.Panes)
            {
                var paneElement = FindByName(pane, name);
                if (paneElement != null)
                {
                    return paneElement;
                }
            }

            // Content is searched only after all docked panes, so a docked match takes precedence.
            // Content that is neither a SplitPane nor a DocumentContentHost yields null.
            var splitPane = xamDockManager.Content as SplitPane;
            if (splitPane != null)
            {
                return FindByName(splitPane, name);
            }

            var documentContentHost = xamDockManager.Content as DocumentContentHost;
            if (documentContentHost != null)
            {
                return FindByName(documentContentHost, name);
            }

            xamDockManager.Content.GetType();
            return null;
        }

        public static void Insert(this XamDockManager xamDockManager, int index, ContentPane contentPane, string ParentName)
        {
            if (string.IsNullOrWhiteSpace(ParentName))
            {
                throw new System.ArgumentException("ParentName cannot be null, empty, or whitespace.");
            }

            var ParentItem = FindByName(xamDockManager, ParentName);
            if (ParentItem == null)
            {
                throw new System.ArgumentException($"{ParentName} does not exist in the XamDockManager");
            }

            // The index must lie between 0 and the current child count, or the collection's Insert
            // throws.
            var splitPane = ParentItem as SplitPane;
            if (splitPane != null)
            {
                splitPane.Panes.Insert(index, contentPane);
                return;
            }

            // If the named element is neither a SplitPane nor a TabGroupPane, such as a
            // ContentPane, the method returns without inserting and without an error.
            var tabGroupPane = ParentItem as TabGroupPane;
            if (tabGroupPane != null)
            {
                tabGroupPane.Items.Insert(index, contentPane);
                return;
            }
        }
    }
}
