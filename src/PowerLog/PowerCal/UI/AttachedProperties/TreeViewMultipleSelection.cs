using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PowerCal.UI.AttachedProperties
{
    /// <summary>
    /// Multiple selection in the parameter trees: a click selects one item (the start item), Ctrl+click adds or
    /// removes an item, Shift+click selects the shown items from the start item to the clicked one. The selection
    /// is the items' data (their headers' contexts).
    /// </summary>
    public static class TreeViewMultipleSelection
    {
        public static readonly DependencyProperty IsItemSelectedProperty =
            DependencyProperty.RegisterAttached("IsItemSelected", typeof(bool), typeof(TreeViewMultipleSelection), new PropertyMetadata(false));

        private static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.RegisterAttached("SelectedItems", typeof(List<TreeViewItem>), typeof(TreeViewMultipleSelection));

        private static readonly DependencyProperty StartItemProperty =
            DependencyProperty.RegisterAttached("StartItem", typeof(TreeViewItem), typeof(TreeViewMultipleSelection));

        static TreeViewMultipleSelection()
        {
            EventManager.RegisterClassHandler(typeof(TreeViewItem), UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(OnItemMouseDown));
        }

        public static bool GetIsItemSelected(DependencyObject item) => (bool)item.GetValue(IsItemSelectedProperty);
        public static void SetIsItemSelected(DependencyObject item, bool value) => item.SetValue(IsItemSelectedProperty, value);

        public static IList GetSelected(TreeView tree) => SelectedItemsOf(tree).Select(i => i.DataContext).ToList();

        public static TreeViewItem GetStartItem(TreeView tree) => (TreeViewItem)tree.GetValue(StartItemProperty);

        public static TreeViewItem FindTreeViewItemFromHeaderContext(TreeView tree, object context) =>
            ShownItems(tree).FirstOrDefault(i => i.DataContext == context);

        /// <summary>Deselects every item of the tree (under root, if given) but except.</summary>
        public static void DeSelectAllItems(TreeView tree, ItemsControl root = null, TreeViewItem except = null)
        {
            var selected = SelectedItemsOf(tree);
            var under = root == null ? null : new HashSet<TreeViewItem>(ShownItems(root));
            foreach (var item in selected.Where(i => i != except && (under == null || under.Contains(i))).ToList())
            {
                SetIsItemSelected(item, false);
                selected.Remove(item);
            }
        }

        private static List<TreeViewItem> SelectedItemsOf(TreeView tree)
        {
            var list = (List<TreeViewItem>)tree.GetValue(SelectedItemsProperty);
            if (list == null)
            {
                list = new List<TreeViewItem>();
                tree.SetValue(SelectedItemsProperty, list);
            }
            return list;
        }

        private static IEnumerable<TreeViewItem> ShownItems(ItemsControl parent)
        {
            foreach (var data in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(data) is TreeViewItem item)
                {
                    yield return item;
                    if (item.IsExpanded)
                        foreach (var child in ShownItems(item))
                            yield return child;
                }
            }
        }

        private static void Select(TreeView tree, TreeViewItem item, bool selected)
        {
            var list = SelectedItemsOf(tree);
            SetIsItemSelected(item, selected);
            if (selected && !list.Contains(item))
                list.Add(item);
            else if (!selected)
                list.Remove(item);
        }

        private static void OnItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            var item = (TreeViewItem)sender;
            if (ItemOf(e.OriginalSource as DependencyObject) != item || !(ItemsControl.ItemsControlFromItemContainer(item) is ItemsControl owner))
                return;
            var tree = TreeOf(item);
            if (tree == null)
                return;

            var start = GetStartItem(tree);
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && start != null)
            {
                var shown = ShownItems(tree).ToList();
                int from = shown.IndexOf(start), to = shown.IndexOf(item);
                if (from < 0) { from = to; tree.SetValue(StartItemProperty, item); }
                DeSelectAllItems(tree);
                foreach (var i in shown.Skip(System.Math.Min(from, to)).Take(System.Math.Abs(to - from) + 1))
                    Select(tree, i, true);
            }
            else if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                Select(tree, item, !GetIsItemSelected(item));
                tree.SetValue(StartItemProperty, item);
            }
            else
            {
                DeSelectAllItems(tree);
                Select(tree, item, true);
                tree.SetValue(StartItemProperty, item);
            }
        }

        private static TreeViewItem ItemOf(DependencyObject element)
        {
            while (element != null && !(element is TreeViewItem))
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            return element as TreeViewItem;
        }

        private static TreeView TreeOf(DependencyObject element)
        {
            while (element != null && !(element is TreeView))
                element = VisualTreeHelper.GetParent(element);
            return element as TreeView;
        }
    }
}
