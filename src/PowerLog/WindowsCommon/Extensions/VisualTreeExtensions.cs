/*
 * Walks the WPF visual tree both ways. FindParent climbs parent links recursively until it reaches
 * an ancestor of the requested type. GetVisualChild searches descendants depth-first and returns
 * the first one that matches.
 */
using System.Windows;
using System.Windows.Media;

namespace WindowsCommon.Extensions
{
    public static class VisualTreeExtensions
    {
        public static TElement FindParent<TElement>(this DependencyObject element)
          where TElement : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(element);
            // The root's parent is null, so when no such ancestor exists the climb ends there and
            // returns null instead of recursing further.
            if (parent == null || parent is TElement)
                return parent as TElement;
            else
                return parent.FindParent<TElement>();
        }

        public static T GetVisualChild<T>(this Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    // A child that doesn't match is searched before its later siblings, so the
                    // first match in depth-first pre-order wins.
                    child = GetVisualChild<T>(v);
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
