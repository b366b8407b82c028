/*
 * Turns a left-button drag over any of several controls into a rectangle selection, which is
 * passed to SelectorFunction once for every control. A mouse down without left Ctrl or left Shift
 * records the start point relative to Parent. Mouse moves and the button release then pass the
 * rectangle spanned by the start and the current point to HandleDrop. SelectorFunction must be
 * assigned before the first drag, because HandleDrop invokes it directly.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Ixravo.UI.Utils
{
    public class SharedDragBox
    {
        public FrameworkElement[] Controls;
        public FrameworkElement Parent;  // this is the parent who owns this drag box
        public Action<FrameworkElement, Point, Point> SelectorFunction;
        /// <summary>
        /// Counts moves while dragging, so only every second move with the button held updates the
        /// selection.
        /// </summary>
        private int throttleCounter = 0;
        #region Private Members
        private bool IsDragging;
        private Point StartDrag;
        #endregion


        public SharedDragBox(FrameworkElement parent, params FrameworkElement[] lefts)
        {
            Parent = parent;
            Controls = lefts.ToArray();

            foreach (FrameworkElement l in Controls)
            {
                WireUp(l);
            }

        }

        public void WireUp(FrameworkElement Left)
        {
            Left.PreviewMouseLeftButtonDown += Left_PreviewMouseLeftButtonDown;
            Left.MouseMove += Left_MouseMove;
            Left.MouseLeftButtonUp += Left_MouseLeftButtonUp;
        }




        void Left_MouseLeave(object sender, MouseEventArgs e)
        {
        }


        private void Left_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsDragging)
            {
                IsDragging = false;
                HandleDrop(e.GetPosition(Parent));
                return;
            }
        }

        void Left_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsDragging)
            {
                // If the button is already released, the increment is skipped, the final rectangle
                // is applied and dragging ends. Otherwise every second move applies the rectangle
                // and resets the counter to 0.
                if (e.LeftButton != MouseButtonState.Pressed || ++throttleCounter > 1)
                {
                    HandleDrop(e.GetPosition(Parent));
                    if (throttleCounter > 1)
                        throttleCounter = 0;
                    else
                        IsDragging = false;
                }
            }
        }
        #region Private Methods

        void HandleDrop(Point stopPoint)
        {
            // Normalizes the corners so minPoint is the top-left whatever the drag direction. For
            // example, a start of (50,10) and a stop of (20,40) give (20,10) and (50,40).
            var minPoint = new Point(
                System.Math.Min(StartDrag.X, stopPoint.X),
                System.Math.Min(StartDrag.Y, stopPoint.Y)
                );

            var maxPoint = new Point(
                System.Math.Max(StartDrag.X, stopPoint.X),
                System.Math.Max(StartDrag.Y, stopPoint.Y)
                );

            foreach (FrameworkElement element in Controls)
            {

                SelectorFunction(element, minPoint, maxPoint);
            }
        }

        void Left_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press with left Ctrl or left Shift held starts no drag.
            if (!(Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.LeftShift)))
            {
                IsDragging = true;
                StartDrag = e.GetPosition(Parent);
            }
        }

        #endregion
    }
}
