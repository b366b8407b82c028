/*
 * Scrolls a ScrollViewer while the left button stays held after a press inside it. A press starts
 * a timer that ticks about every 33 ms at Background priority. Each tick scrolls toward any edge
 * the pointer is within 40 units of, or beyond. Releasing the button stops the timer, through
 * either the mouse-up handler or the tick's own check. Attaching hooks the preview mouse events,
 * and detaching unhooks them and stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;

using System.Windows.Interactivity;

namespace PowerCal.UI.Controls.Behaviors
{
    public class ScrollViewerDragAutoScroll : Behavior<ScrollViewer>
    {
        protected const int AutoScrollTimerIntervalInMs = 33;
        protected const DispatcherPriority TimerPriority = DispatcherPriority.Background;
        protected readonly TimeSpan AutoScrollTimerInterval = TimeSpan.FromMilliseconds(AutoScrollTimerIntervalInMs);

        protected DispatcherTimer AutoScrollTimer { get; }

        public ScrollViewerDragAutoScroll()
        {
            this.AutoScrollTimer = new DispatcherTimer(this.AutoScrollTimerInterval, TimerPriority, AutoScrollTimer_Tick, this.Dispatcher);
        }

        protected override void OnAttached()
        {
            // Stopping the timer here means ticks follow only a press on the attached viewer.
            AutoScrollTimer.Stop();

            // Removing the handler before adding it keeps it from being registered twice if the
            // behavior is attached again.
            this.AssociatedObject.PreviewMouseUp -= ScrollViewer_PreviewMouseUp;
            this.AssociatedObject.PreviewMouseUp += ScrollViewer_PreviewMouseUp;

            this.AssociatedObject.PreviewMouseDown -= ScrollViewer_PreviewMouseDown;
            this.AssociatedObject.PreviewMouseDown += ScrollViewer_PreviewMouseDown;
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.PreviewMouseDown -= ScrollViewer_PreviewMouseDown;
            this.AssociatedObject.PreviewMouseUp -= ScrollViewer_PreviewMouseUp;
            AutoScrollTimer.Stop();
        }

        private void ScrollViewer_PreviewMouseDown(object sender, MouseEventArgs e)
        {
            // A press on the border named CornerScrollBarRectangle does not start auto-scrolling.
            var cornerRectangle = e.OriginalSource as Border;
            if (cornerRectangle != null && cornerRectangle.Name == "CornerScrollBarRectangle") return;

            AutoScrollTimer.Start();
        }


        private void ScrollViewer_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            AutoScrollTimer.Stop();
        }

        private void AutoScrollTimer_Tick(object sender, EventArgs e)
        {
            // This check ends scrolling even when no PreviewMouseUp reaches the viewer, and also
            // after the behavior has been detached.
            if (Mouse.LeftButton != MouseButtonState.Pressed || AssociatedObject == null)
            {
                this.AutoScrollTimer.Stop();
                return;
            }

            ScrollViewer scrollViewer = this.AssociatedObject;

            Point pt = Mouse.GetPosition(scrollViewer);

            var x = pt.X;
            var y = pt.Y;
            // The position is relative to the viewer, so it can be negative. The step is (40 - x)
            // * 0.7: at x = 10 the view moves 21 units left per tick, and at x = -20 it moves 42.
            if (pt.X < 40)
            {
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - (40 - x) * 0.7);
            }
            else if (pt.X > scrollViewer.ActualWidth - 40)
            {
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + (x - (scrollViewer.ActualWidth - 40)) * 0.7);
            }

            // The vertical axis is handled on its own with the same band and factor, so a pointer
            // near a corner scrolls diagonally.
            if (pt.Y < 40)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - (40 - y) * 0.7);
            }
            else if (pt.Y > scrollViewer.ActualHeight - 40)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + (y - (scrollViewer.ActualHeight - 40)) * 0.7);
            }
        }
    }


}
