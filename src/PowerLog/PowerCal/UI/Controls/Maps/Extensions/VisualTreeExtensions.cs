/*
 * Helpers that walk the WPF element tree: two search upward for an ancestor, and one searches
 * downward for the first descendant of a given type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PowerCal.UI.Controls.Maps.Extensions
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The search starts at the parent, never the element itself. It falls back from the visual
        /// parent to the logical Parent and then to TemplatedParent, so it can reach elements
        /// outside the visual tree. It returns null when it runs out of parents.
        /// </summary>
        public static TElement FindParent<TElement>(this DependencyObject element) where TElement : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(element) ?? (element as FrameworkElement)?.Parent ?? (element as FrameworkElement)?.TemplatedParent;

            if (parent == null || parent is TElement)
            {
                return parent as TElement;
            }

            return FindParent<TElement>(parent);
        }


        /// <summary>
        /// Follows visual parents only, and both the type and the Name must match. The walk ends
        /// with null at the root or at a parent that is not a FrameworkElement.
        /// </summary>
        public static TElement FindParentByName<TElement>(this FrameworkElement element, string name) where TElement : FrameworkElement
        {

            var parent = VisualTreeHelper.GetParent(element);

            if (parent == null) return null;

            if (parent is TElement && (parent as FrameworkElement).Name == name)
            {
                return parent as TElement;
            }

            return (parent as FrameworkElement)?.FindParentByName<TElement>(name);
        }


        /// <summary>
        /// Searches depth-first: each child is tested before its own descendants, and the first
        /// match in that order is returned, or null if there is none. The parent itself is never
        /// tested.
        /// </summary>
        public static T GetVisualChild<T>(this Visual parent) where T : Visual
        {
            T child = default(T);

            var numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                var v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = v.GetVisualChild<T>();
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

    }
}
