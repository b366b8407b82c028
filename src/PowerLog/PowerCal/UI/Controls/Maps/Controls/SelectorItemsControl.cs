/*
 * Adds mouse-driven multi-selection by item index to an ItemsControl. A preview mouse-down finds
 * the clicked item container and sends it to Ctrl-click toggling, Shift-click range selection, or
 * a plain click that starts a drag; the drag then extends the range on each mouse move until
 * mouse-up. All paths share the anchor stack and the SelectedIndexes list, and pass their changes
 * through UpdateSelectedIndexes, which edits the list and raises SelectedIndexesChanged.
 * SelectionStart marks the start of a gesture and SelectionEnd reports the top anchor when the
 * mouse is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PowerCal.UI.Controls.Maps.Controls.Events;
using PowerCal.UI.Controls.Maps.Extensions;

namespace PowerCal.UI.Controls.Maps.Controls
{
    public class SelectorItemsControl : ItemsControl
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(SelectorItemsControl));
        public static readonly DependencyProperty SelectedIndexesProperty = DependencyProperty.Register("SelectedIndexes", typeof(List<int>), typeof(SelectorItemsControl));
        public static readonly RoutedEvent SelectionStartEvent = EventManager.RegisterRoutedEvent("SelectionStart", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectorItemsControl));
        public static readonly RoutedEvent SelectionEndEvent = EventManager.RegisterRoutedEvent("SelectionEnd", RoutingStrategy.Bubble, typeof(SelectionEventHandler), typeof(SelectorItemsControl));
        public static readonly RoutedEvent SelectedIndexesChangedEvent = EventManager.RegisterRoutedEvent("SelectedIndexesChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(SelectorItemsControl));


        public event RoutedEventHandler SelectionStart
        {
            add => AddHandler(SelectionStartEvent, value);
            remove => RemoveHandler(SelectionStartEvent, value);
        }


        void RaiseSelectionStartEvent()
        {
            var selectionStartEventArgs = new RoutedEventArgs(SelectionStartEvent);
            RaiseEvent(selectionStartEventArgs);
        }


        public event SelectionEventHandler SelectionEnd
        {
            add => AddHandler(SelectionEndEvent, value);
            remove => RemoveHandler(SelectionEndEvent, value);
        }


        void RaiseSelectionEndEvent()
        {
            // No SelectionEnd is raised while the anchor stack is empty; otherwise the top of the
            // stack is reported as the anchor.
            if (!anchor.Any()) return;

            var selectionEndEventArgs = new SelectionEventArgs(SelectionEndEvent)
            {
                Anchor = anchor.Peek()
            };
            RaiseEvent(selectionEndEventArgs);
        }


        public event SelectionChangedEventHandler SelectedIndexesChanged
        {
            add => AddHandler(SelectedIndexesChangedEvent, value);
            remove => RemoveHandler(SelectedIndexesChangedEvent, value);
        }


        void RaiseSelectedIndexesChangedEvent(List<int> removedIndexes, List<int> addedIndexes)
        {
            var selectedIndexesChangedEventArgs = new SelectionChangedEventArgs(SelectedIndexesChangedEvent, removedIndexes, addedIndexes);
            RaiseEvent(selectedIndexesChangedEventArgs);
        }


        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }


        /// <summary>
        /// The selection methods edit this list in place instead of replacing it, so changes are
        /// announced through SelectedIndexesChanged rather than through this setter.
        /// </summary>
        public List<int> SelectedIndexes
        {
            get => (List<int>)GetValue(SelectedIndexesProperty);
            set => SetValue(SelectedIndexesProperty, value);
        }


        /// <summary>
        /// The top of the stack is the pivot for Shift-click and drag ranges. Ctrl-click pushes
        /// each newly added index, so removing the current pivot falls back to the one before it.
        /// </summary>
        Stack<int> anchor = new Stack<int>();


        public SelectorItemsControl()
        {
            SelectedIndexes = new List<int>();

            // This control takes mouse capture on every press, so a press outside the captured
            // subtree arrives here and resets the selection.
            this.AddHandler(Mouse.PreviewMouseDownOutsideCapturedElementEvent, new MouseButtonEventHandler(Mouse_PreviewMouseDownOutsideCapturedElement));
        }


        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            var container = (e.OriginalSource as DependencyObject)?.FindParent<ContentPresenter>();

            if (container != null)
            {
                var index = ItemContainerGenerator.IndexFromContainer(container);

                // Control is tested before Shift, so Ctrl+Shift acts as a Ctrl-click.
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    ControlClick(container);
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
                {
                    ShiftClick(container);
                }
                else
                {
                    DragSelect(container);
                }
            }

            // Capture uses SubTree mode even when no item was hit, so later moves, the mouse-up
            // and outside presses reach this control until capture is released.
            Mouse.Capture(this, CaptureMode.SubTree);
        }


        /// <summary>
        /// Toggles one index. With no anchor, a new gesture starts and the old selection is queued
        /// for removal, so the first Ctrl-click replaces it.
        /// </summary>
        void ControlClick(FrameworkElement container)
        {
            var removedIndexes = new List<int>();
            var addedIndexes = new List<int>();

            var index = ItemContainerGenerator.IndexFromContainer(container);

            if (!anchor.Any())
            {
                RaiseSelectionStartEvent();
                removedIndexes.AddRange(SelectedIndexes);
            }

            if (SelectedIndexes.Contains(index))
            {
                removedIndexes.Add(index);

                if (anchor.Contains(index))
                {
                    // A stack enumerates from top to bottom, so the filtered items are reversed
                    // before rebuilding to keep the old top on top. For example, pushes 2, 5, 7
                    // enumerate as 7, 5, 2; removing 5 leaves 7, 2, and reversing gives 2, 7,
                    // which rebuilds with 7 on top.
                    anchor = new Stack<int>(anchor.Where((t) => t != index).Reverse());
                    // If the last anchor was removed, another still-selected index becomes the
                    // pivot, so later Shift-clicks and drags still have one.
                    if (!anchor.Any() && SelectedIndexes.Any((t) => t != index))
                    {
                        anchor.Push(SelectedIndexes.First((t) => t != index));
                    }
                }
            }
            else
            {
                addedIndexes.Add(index);
                anchor.Push(index);
            }

            UpdateSelectedIndexes(removedIndexes.Distinct().ToList(), addedIndexes.Distinct().ToList());
        }


        /// <summary>
        /// With no anchor, the click starts a selection at that index. Otherwise the selection
        /// becomes the inclusive range between the top anchor and the clicked index, e.g. anchor 7
        /// and click 3 give 3 to 7. The anchor stays, so repeated Shift-clicks pivot on it.
        /// </summary>
        void ShiftClick(FrameworkElement container)
        {
            var addedIndexes = new List<int>();
            var removedIndexes = new List<int>();

            var index = ItemContainerGenerator.IndexFromContainer(container);

            if (!anchor.Any())
            {
                RaiseSelectionStartEvent();
                anchor.Push(index);
                addedIndexes.Add(anchor.Peek());
            }
            else
            {
                removedIndexes.AddRange(SelectedIndexes);
                for (var i = Math.Min(anchor.Peek(), index); i <= Math.Max(anchor.Peek(), index); i++)
                {
                    addedIndexes.Add(i);
                }
            }

            UpdateSelectedIndexes(removedIndexes.Distinct().ToList(), addedIndexes.Distinct().ToList());
        }


        void DragSelect(FrameworkElement container)
        {
            var addedIndexes = new List<int>();
            var removedIndexes = new List<int>();

            var index = ItemContainerGenerator.IndexFromContainer(container);

            RaiseSelectionStartEvent();

            removedIndexes.AddRange(SelectedIndexes);
            // Because the list is cleared first, the clicked index is always re-added by
            // UpdateSelectedIndexes, even if it was already selected. The old items are still
            // reported as removed.
            SelectedIndexes.Clear();

            anchor.Clear();
            anchor.Push(index);

            // Mouse moves extend the drag only from this press until the mouse-up, which detaches
            // the handler.
            PreviewMouseMove += SelectorItemsControl_PreviewMouseMove;

            addedIndexes.Add(anchor.Peek());

            UpdateSelectedIndexes(removedIndexes.Distinct().ToList(), addedIndexes.Distinct().ToList());
        }


        /// <summary>
        /// Rebuilds the range from the top anchor to the item under the pointer, along the
        /// orientation axis. Past the start edge the range runs from 0 to the anchor; past the end
        /// edge it runs from the anchor to the last item, e.g. anchor 4 of 10 items gives 4 to 9.
        /// </summary>
        void SelectorItemsControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var addedIndexes = new List<int>();
            var removedIndexes = new List<int>();

            var mousePoint = e.GetPosition(this);

            if (MouseBeforeControl(mousePoint, this))
            {
                removedIndexes.AddRange(SelectedIndexes);
                for (var i = 0; i <= anchor.Peek(); i++)
                {
                    addedIndexes.Add(i);
                }
            }
            else if (MouseAfterControl(mousePoint, this))
            {
                removedIndexes.AddRange(SelectedIndexes);
                for (var i = anchor.Peek(); i <= Items.Count - 1; i++)
                {
                    addedIndexes.Add(i);
                }
            }
            else
            {
                // Items without a generated FrameworkElement container are skipped. If the pointer
                // is over no container, for example exactly on a border, both lists stay empty and
                // the selection does not change.
                for (var i = 0; i < Items.Count; i++)
                {
                    if (!(ItemContainerGenerator.ContainerFromIndex(i) is FrameworkElement container)) continue;

                    var mousePointerToElement = e.GetPosition(container);
                    if (MouseAlignedWithControl(mousePointerToElement, container))
                    {
                        removedIndexes.AddRange(SelectedIndexes);
                        for (var j = Math.Min(anchor.Peek(), i); j <= Math.Max(anchor.Peek(), i); j++)
                        {
                            addedIndexes.Add(j);
                        }
                    }
                }
            }

            UpdateSelectedIndexes(removedIndexes.Distinct().ToList(), addedIndexes.Distinct().ToList());
        }


        bool MouseBeforeControl(Point mousePoint, FrameworkElement element)
        {
            if (Orientation == Orientation.Horizontal) return mousePoint.X < 0;
            else return mousePoint.Y < 0;
        }


        bool MouseAfterControl(Point mousePoint, FrameworkElement element)
        {
            if (Orientation == Orientation.Horizontal)
                return mousePoint.X > element.ActualWidth;
            else
                return mousePoint.Y > element.ActualHeight;
        }


        /// <summary>
        /// The bounds are strict, so a pointer exactly on a shared edge matches neither item. The
        /// cross axis is not checked, so any pointer level with an item counts.
        /// </summary>
        bool MouseAlignedWithControl(Point mousePoint, FrameworkElement container)
        {
            if (Orientation == Orientation.Horizontal) return (mousePoint.X > 0) && (mousePoint.X < container.ActualWidth);
            else return (mousePoint.Y > 0) && (mousePoint.Y < container.ActualHeight);
        }


        /// <summary>
        /// Every mouse-up ends the gesture: capture and the drag handler are released before
        /// SelectionEnd reports the anchor.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);

            this.ReleaseMouseCapture();
            this.PreviewMouseMove -= SelectorItemsControl_PreviewMouseMove;

            RaiseSelectionEndEvent();
        }


        /// <summary>
        /// Clears the list and the anchors directly, without raising SelectedIndexesChanged.
        /// </summary>
        void Mouse_PreviewMouseDownOutsideCapturedElement(object sender, MouseButtonEventArgs e)
        {
            SelectedIndexes.Clear();
            anchor.Clear();

            this.ReleaseMouseCapture();
        }

        /// <summary>
        /// Reports only the net change. Indexes that are both removed and re-added are dropped from
        /// the removals, and already selected ones from the additions; e.g. with 2, 3, 4 selected,
        /// a range of 2 to 5 removes nothing and adds only 5.
        /// </summary>
        void UpdateSelectedIndexes(List<int> removedIndexes, List<int> addedIndexes)
        {
            var filteredRemovedIndexes = removedIndexes.Where((t) => !addedIndexes.Contains(t)).ToList();
            var filteredAddedIndexes = addedIndexes.Where((t) => !SelectedIndexes.Contains(t)).ToList();

            foreach (var index in filteredRemovedIndexes)
            {
                SelectedIndexes.Remove(index);
            }
            foreach (var index in filteredAddedIndexes)
            {
                SelectedIndexes.Add(index);
            }

            RaiseSelectedIndexesChangedEvent(filteredRemovedIndexes, filteredAddedIndexes);
        }
    }
}
