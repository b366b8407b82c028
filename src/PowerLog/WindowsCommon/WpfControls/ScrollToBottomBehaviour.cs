/*
 * Keeps a ScrollViewer at its end: each scroll change, including growth of the content, jumps back
 * to the bottom.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace WindowsCommon.WpfControls
{
    public class ScrollToBottomBehavior : Behavior<ScrollViewer>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.ScrollChanged += OnScrollChanged;
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            AssociatedObject.ScrollToBottom();
        }

        protected override void OnDetaching()
        {
            // Unhooks the handler before the base detach, while AssociatedObject still refers to
            // the viewer.
            AssociatedObject.ScrollChanged -= OnScrollChanged;
            base.OnDetaching();
        }
    }
}
