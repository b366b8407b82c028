/*
 * Adds an attached Enabled flag that, when set on a Grid, waits for the Grid's Loaded event and
 * then links the first two ListBoxes in its visual tree to a SharedDragBox. The callback handed to
 * SharedDragBox turns two points in Grid coordinates into a contiguous range selection in each
 * ListBox. The remaining static helpers walk the visual tree, either up to an enclosing
 * ListBoxItem or down to descendants of a given type.
 */
using Ixravo.UI.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PowerCal.UI.Controls.Functions.AttachedProperties
{
    public class GridMultiSelect
    {
        /// <summary>
        /// Defaults to false. Changes are handled by OnEnabledPropertyChanged, which only reacts
        /// when the target is a Grid.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(GridMultiSelect), new PropertyMetadata(false, OnEnabledPropertyChanged));

        public static void SetEnabled(DependencyObject dp, bool value)
        {
            dp.SetValue(EnabledProperty, value);
        }

        public static bool GetEnabled(DependencyObject dp)
        {
            return (bool)dp.GetValue(EnabledProperty);
        }

        /// <summary>
        /// Turning the flag on subscribes OnGridIsLoaded, and turning it off unsubscribes it. The
        /// drag box is built on the next Loaded event, so setting the flag on a Grid that has
        /// already loaded does nothing until it loads again.
        /// </summary>
        private static void OnEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Grid)
            {
                Grid g = d as Grid;
                if (e.NewValue as bool? == true)
                {
                    g.Loaded += OnGridIsLoaded;
                }
                else
                {
                    g.Loaded -= OnGridIsLoaded;
                }
            }
        }

        private static void OnGridIsLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is Grid)
            {
                Grid grd = sender as Grid;
                // The Grid takes keyboard focus as soon as it loads, before the ListBoxes are
                // searched.
                grd.Focus();

                // The search is depth-first and in visual-tree order, so the first two ListBoxes
                // found are the ones used. With fewer than two ListBoxes, nothing is attached.
                ListBox[] listBoxes = FindVisualChildren<ListBox>(grd).ToArray();
                if (listBoxes.Length > 1)
                {
                    _ = new Ixravo.UI.Utils.SharedDragBox(grd, new FrameworkElement[] { listBoxes[0], listBoxes[1] })
                    {
                        // Called with one ListBox and two points in Grid coordinates. The
                        // ListBox's previous selection is cleared first, so a ListBox outside the
                        // dragged rectangle ends up with nothing selected.
                        SelectorFunction = (control, ptA, ptB) =>
                        {
                            ListBox lbx = control as ListBox;
                            lbx.SelectedItems.Clear();

                            Point position = lbx.TranslatePoint(new Point(0, 0), grd);
                            Rect controlRect = new Rect(position, new Size(lbx.ActualWidth, lbx.ActualHeight));
                            if (controlRect.IntersectsWith(new Rect(ptA, ptB)))
                            {
                                // The points are passed through ShapeArithmetic.BroughtIntoRect
                                // with the ListBox bounds and a value of 3. They are then
                                // translated into the ListBox's own coordinates so that
                                // InputHitTest can find the element under each one.
                                ptA = ShapeArithmetic.BroughtIntoRect(ptA, controlRect, 3);
                                ptB = ShapeArithmetic.BroughtIntoRect(ptB, controlRect, 3);
                                ptA = grd.TranslatePoint(ptA, lbx);
                                ptB = grd.TranslatePoint(ptB, lbx);

                                ListBoxItem itemA = GetParentListBoxItem(lbx.InputHitTest(ptA) as FrameworkElement);
                                ListBoxItem itemB = GetParentListBoxItem(lbx.InputHitTest(ptB) as FrameworkElement);
                                if ((itemA != null) && (itemB != null))
                                {
                                    // Indices are looked up through the item content, not the
                                    // container. The loop runs upward from indA, so for indA = 2
                                    // and indB = 5 it selects items 2, 3, 4 and 5. If indB is
                                    // lower than indA, nothing is added.
                                    int indA = lbx.Items.IndexOf(itemA.Content);
                                    int indB = lbx.Items.IndexOf(itemB.Content);
                                    if ((indA != -1) && (indB != -1))
                                    {
                                        for (int i = indA; i <= indB; i++)
                                        {
                                            lbx.SelectedItems.Add(lbx.Items.GetItemAt(i));
                                        }
                                    }
                                }
                            }
                        },
                    };
                }
            }
        }

        /// <summary>
        /// Gives the Grid keyboard focus when it is clicked. It is public so that it can be wired
        /// up as a mouse handler from outside this class.
        /// </summary>
        public static void OnMouseDownOutsideElement(object sender, MouseButtonEventArgs e)
        {
            if (sender is Grid)
            {
                Grid g = sender as Grid;
                g.Focus();
            }
        }

        /// <summary>
        /// Walks visual parents starting at el, which may itself be the ListBoxItem. Returns null
        /// when el is null or has no ListBoxItem ancestor.
        /// </summary>
        public static ListBoxItem GetParentListBoxItem(FrameworkElement el)
        {
            DependencyObject current = el;
            while ((current != null) && !(current is ListBoxItem))
            {
                current = VisualTreeHelper.GetParent(current);
            }
            return current as ListBoxItem;
        }

        /// <summary>
        /// A lazy, depth-first, pre-order walk: each child is yielded before its own descendants. A
        /// null root yields nothing.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if ((child != null) && (child is T))
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// A breadth-first search that includes the reference object itself. Returns the nearest
        /// match by depth, or default(T) if none is found.
        /// </summary>
        private static T FindChild<T>(DependencyObject reference) where T : class
        {
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            queue.Enqueue(reference);
            while (queue.Count > 0)
            {
                DependencyObject item = queue.Dequeue();
                T valueByCast = item as T;
                if (valueByCast != null)
                    return valueByCast;

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(item); i++)
                    queue.Enqueue(VisualTreeHelper.GetChild(item, i));
            }

            return default(T);
        }
    }
}
