/*
 * Hosts a scrollable, zoomable canvas of board items that the user can drag, resize, snap and
 * select. Dropped objects become (view model, point) pairs added to the board view model's
 * TuningItems. When an item's grid loads and the item has no width yet, it gets a default size.
 * Dragging and resizing follow the same steps: each move or edge delta is kept inside the board's
 * MaxWidth/MaxHeight, pulled onto nearby edges of other items within MagneticEdgeRange, and
 * rounded to a 5 unit grid on release. MouseHandlingMode is the shared state that keeps item
 * dragging and Space-drag panning apart, and the resize flags are set on the first drag delta and
 * cleared when the drag completes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PowerCal.UI.Controls.Elements;
using PowerCal.UI.Controls.Enums;
using PowerCal.UI.Controls.Functions.Views;
using PowerCal.UI.Controls.Interfaces;
using PowerCal.UI.Controls.Maps;
using PowerCal.UI.Controls.SerializeHelp;
using PowerCal.UI.DragDrop;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Functions;
using Ixravo.PowerCal.ViewModels.Gauges;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Scalars;
using Ixravo.UI.Utils;
using Ixravo.UI.Utils.DragDrop;
using Ixravo.Utils;

namespace PowerCal.UI.Controls.Boards {
    public partial class CanvasBoardContrainer : UserControl, IPowerCalDropRegionExtended {

        /// <summary>
        /// Distance, in canvas units, within which an edge is pulled onto another item's edge; the
        /// test is a strict less-than, so an edge exactly 15 away is left alone.
        /// </summary>
        private readonly double MagneticEdgeRange = 15;
        /// <summary>
        /// Width of the band along each viewport edge where a dragged item makes the view scroll;
        /// speed ramps from zero at the band's inner side to full at the viewport edge.
        /// </summary>
        private const double AUTO_SCROLL_REGION_SIZE = 50;
        /// <summary>
        /// Full scroll speed, reached when the mouse is at or beyond the viewport edge;
        /// CheckAutoScroll scales it by the elapsed frame time.
        /// </summary>
        private const double AUTO_SCROLL_DELTA = 1000; // units per sec
        private const double CONTAINER_PADDING = 15; //Gives extra space so that scroll bars don't cover the content when active
        /// <summary>
        /// The same grid step is used when a moved item is released, when a resized edge is let go,
        /// and when a newly loaded item is first placed; coordinates round to the nearest multiple.
        /// </summary>
        private const double SNAP_TO_GRID_PIXEL_COUNT = 5; // Snaps to grid 5 pixels

        // Values for default Title Bar min and max height
        private const int DefaultItemTitleBarMinHeight = 25;
        private const int DefaultItemTitleBarMaxHeight = 50;

        // Values for Default Min Heights
        private const int DefaultMinTuneItemHeight = 80;
        private const int DefaultMinPidItemHeight = 60;
        private const int DefaultMinGaugeGroupHeight = 100;
        private const int DefaultMinGaugeZoneHeight = 200;

        // Values for DefaultMaxHeight
        //    Constant for now but could be moved to a variable on the Container at a later time
        private const int DefaultMaxHeight = 4320;

        // Values for Default Min Width values
        private const int DefaultMinTuneItemWidth = 206; // width required to fit in buttons at the bottom of PID, NonInputDigitalScalarTuneItemView, RawPercentScalarTuneItemView, and ImmobilizerAntennaChart views
        private const int DefaultMinPidItemWidth = 100;
        private const int DefaultMinGaugeGroupWidth = 100;
        private const int DefaultMinGaugeZoneWidth = 200;

        // Values for DefaultMaxWDith
        //    Constant for now but could be moved to a variable on the Container at a later time
        private const int DefaultMaxWidth = 3840;

        //Collapsed view is the minimum utility view height.
        private const double MinimumExpandedUtilityViewHeight = 250;

        /// <summary>
        /// Board view model whose BoardItems are drawn and checked for magnetic edges; the default
        /// instance in the metadata is created once and shared by every control that never sets
        /// this property.
        /// </summary>
        public static readonly DependencyProperty CanvasBoardViewModelProperty = 
            DependencyProperty.Register("CanvasBoardViewModel", typeof(CanvasBoardViewModel), typeof(CanvasBoardContrainer), 
                new PropertyMetadata(new CanvasBoardViewModel(null)));

        /// <summary>
        /// Title bar height bounds; AddItems uses twice the minimum as the diagonal step between
        /// items dropped together.
        /// </summary>
        public static readonly DependencyProperty ItemTitleBarMinHeightProperty = 
            DependencyProperty.Register("ItemTitleBarMinHeight", typeof(int), typeof(CanvasBoardContrainer), 
                new PropertyMetadata(DefaultItemTitleBarMinHeight));

        public static readonly DependencyProperty ItemTitleBarMaxHeightProperty = 
            DependencyProperty.Register("ItemTitleBarMaxHeight", typeof(int), typeof(CanvasBoardContrainer), 
                new PropertyMetadata(DefaultItemTitleBarMaxHeight));

        /// <summary>
        /// Board limits in canvas units: dragged items are kept inside 0..MaxWidth and
        /// 0..MaxHeight, and loaded items are capped at them.
        /// </summary>
        public static readonly DependencyProperty MaxWidthProperty = 
            DependencyProperty.Register("MaxWidth", typeof(int), typeof(CanvasBoardContrainer), 
                new PropertyMetadata(DefaultMaxWidth));

        public static readonly DependencyProperty MaxHeightProperty = 
            DependencyProperty.Register("MaxHeight", typeof(int), typeof(CanvasBoardContrainer), 
                new PropertyMetadata(DefaultMaxHeight));

        /// <summary>
        /// The drop helper is created here with this control as its region; the inner canvas is
        /// looked up only once the control has loaded, so drop and pan code that reads
        /// _containerCanvas relies on Loaded having run.
        /// </summary>
        public CanvasBoardContrainer() {
            InitializeComponent();
            _parameterTreeDropHelper = new ParameterDropHelper(this);
            Loaded += CanvasBoardContrainer_Loaded;
        }

        private void CanvasBoardContrainer_Loaded(object sender, RoutedEventArgs e) {
            _containerCanvas = this.FindChild<Canvas>("_canvas");
        }

        /// <summary>
        /// Item dragging starts only when the mode is None, and each mouse-up handler resets the
        /// mode only when it is in its own mode.
        /// </summary>
        private MouseHandlingMode MouseHandlingMode {
            get { return _MouseHandlingMode; }
            set { _MouseHandlingMode = value; }
        }

        public CanvasBoardViewModel CanvasBoardViewModel {
            get { return (CanvasBoardViewModel)GetValue(CanvasBoardViewModelProperty); }
            set { SetValue(CanvasBoardViewModelProperty, value); }
        }

        /// <summary>
        /// False when the view model or its item list is null, because the lifted comparison of
        /// null with 0 yields false; Count() enumerates the whole sequence.
        /// </summary>
        public bool HasBoardItems => CanvasBoardViewModel?.BoardItems?.Count() > 0;

        public int ItemTitleBarMinHeight {
            get { return (int)GetValue(ItemTitleBarMinHeightProperty); }
            set { SetValue(ItemTitleBarMinHeightProperty, value); }
        }

        public int ItemTitleBarMaxHeight {
            get { return (int)GetValue(ItemTitleBarMaxHeightProperty); }
            set { SetValue(ItemTitleBarMaxHeightProperty, value); }
        }

        /// <summary>
        /// These int properties hide FrameworkElement's double MaxWidth/MaxHeight, so code in this
        /// class that reads MaxWidth gets the board limit, not the layout limit.
        /// </summary>
        public int MaxWidth {
            get { return (int)GetValue(MaxWidthProperty); }
            set { SetValue(MaxWidthProperty, value); }
        }

        public int MaxHeight {
            get { return (int)GetValue(MaxHeightProperty); }
            set { SetValue(MaxHeightProperty, value); }
        }

        /// <summary>
        /// Raised from the item-grid preview handler with the previous and new selection, before
        /// SelectedItem is replaced.
        /// </summary>
        public event EventHandler<SelectedItemChangedArgs> SelectedItemChanged;

        public CanvasBoardItem SelectedItem {
            get { return (CanvasBoardItem)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SelectedItem.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(CanvasBoardItem), typeof(CanvasBoardItem));

        /// <summary>
        /// Explicit implementation hands the drop region this control's own UI dispatcher.
        /// </summary>
        Dispatcher IPowerCalDropRegion.Dispatcher => Dispatcher;

        /// <summary>
        /// Measures the time between rendered frames during an item drag, so the auto-scroll
        /// distance follows real time rather than frame rate.
        /// </summary>
        private Stopwatch FrameTimer = new Stopwatch();
        /// <summary>
        /// Point inside the dragged item where it was grabbed; it is subtracted on every move so
        /// the item keeps that offset under the cursor and its corner does not jump to the cursor.
        /// </summary>
        private Point mouseDragOffset;
        private ParameterDropHelper _parameterTreeDropHelper;
        /// <summary>
        /// Inner canvas found by name on Loaded; drop positions and pan deltas are measured against
        /// it.
        /// </summary>
        private Canvas _containerCanvas;

        #region UI Event Handling
        /// <summary>
        /// Starts an item drag from a press on the item's grid. Even a locked item enters
        /// DraggingItem mode and captures the mouse, so the matching mouse-up still arrives and
        /// resets the mode; only unlocked items start auto-scroll and mark the event handled.
        /// </summary>
        private void Control_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            CanvasBoardItem boardItem = ((FrameworkElement)sender).DataContext as CanvasBoardItem;
            UIElement gridControl = sender as UIElement;

            // Ignore the click if Ctrl is pressed.  Ctrl + Click is a special commmand for the graphs.
            // If we are zoomed out, we should ignore the click and allow passing to the parent control for zooming.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 || MouseHandlingMode != MouseHandlingMode.None)
                return;

            // The mode is set before capture, so a second press during the drag fails the None
            // check above and is ignored.
            MouseHandlingMode = MouseHandlingMode.DraggingItem;
            gridControl.CaptureMouse();

            // Press the control to where you grabbed it
            mouseDragOffset = e.GetPosition(gridControl);

            // Locked items cannot be moved
            if (boardItem.IsLocked) {
                // Locked: the No cursor shows until release, and the event is left unhandled so it
                // keeps routing.
                Cursor = Cursors.No;
                return;
            } else {
                // Auto-scroll runs once per rendered frame for the whole drag and is unhooked in
                // the mouse-up handler; without that unhook it would keep scrolling after release.
                CompositionTarget.Rendering += CheckAutoScroll;
                FrameTimer.Start();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Ends an item drag. It acts only in DraggingItem mode, so a release that ends panning, or
        /// one whose press was ignored, does nothing here.
        /// </summary>
        private void Control_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (MouseHandlingMode != MouseHandlingMode.DraggingItem)
                return;

            MouseHandlingMode = MouseHandlingMode.None;
            ((UIElement)sender).ReleaseMouseCapture();
            Cursor = Cursors.Arrow;

            // Removes the per-frame scroll hook the press added and pauses the frame timer.
            CompositionTarget.Rendering -= CheckAutoScroll;
            FrameTimer.Stop();

            // The magnetic position from the last move is rounded to the grid only here, once per
            // drag, so during the drag the item follows the mouse without stepping.
            RepositionToGrid(((FrameworkElement)sender).DataContext as CanvasBoardItem);

            e.Handled = true;
        }

        /// <summary>
        /// Moves an item's top-left corner to the nearest grid point; the size is untouched.
        /// </summary>
        private void RepositionToGrid(CanvasBoardItem boardItem) {
            double x = SnapCoordinateToGrid(boardItem.CurrentLocation.X);
            double y = SnapCoordinateToGrid(boardItem.CurrentLocation.Y);
            boardItem.CurrentLocation = new Point(x, y);
        }

        /// <summary>
        /// Rounds to the nearest multiple of the grid step. Math.Round uses banker's rounding, so
        /// an exact midpoint goes to the even multiple: 123.4 gives 24.68, rounded to 25, result
        /// 125; 122.5 gives 24.5, rounded to 24, result 120.
        /// </summary>
        private static double SnapCoordinateToGrid(double coordinate) {
            return Math.Round(coordinate / SNAP_TO_GRID_PIXEL_COUNT) * SNAP_TO_GRID_PIXEL_COUNT;
        }

        /// <summary>
        /// Moves the dragged item with the mouse. The new top-left is the mouse position in
        /// ItemsContainer minus the grab offset, kept inside the board, then adjusted by magnetic
        /// edges, which write CurrentLocation.
        /// </summary>
        private void Control_MouseMove(object sender, MouseEventArgs e) {
            CanvasBoardItem boardItem = ((FrameworkElement)sender).DataContext as CanvasBoardItem;

            if (MouseHandlingMode != MouseHandlingMode.DraggingItem || boardItem.IsLocked)
                return;

            // Example: the mouse at (420, 300) with grab offset (20, 10) puts the top-left at
            // (400, 290).
            Point loc = e.GetPosition(ItemsContainer);
            loc.Offset(-mouseDragOffset.X, -mouseDragOffset.Y);

            // Ensure we are not placing it outside on the left or top
            if (loc.X < 0.0d)
                loc.Offset(-loc.X, 0.0d);
            if (loc.Y < 0.0d)
                loc.Offset(0.0d, -loc.Y);

            // Ensure we are not placing it outside on the right and bottom
            if (loc.X + boardItem.Width > MaxWidth)
                loc.Offset(MaxWidth - (loc.X + boardItem.Width), 0.0d);
            // Example for the right side above: MaxWidth 3840, width 400 and X 3500 give a right
            // edge of 3900, so X is shifted by -60 to 3440; Y is treated the same way against
            // MaxHeight.
            if (loc.Y + boardItem.Height > MaxHeight)
                loc.Offset(0.0d, MaxHeight - (loc.Y + boardItem.Height));

            // Grid snapping waits for the mouse-up handler; here only the edge magnet adjusts the
            // point before it is stored.
            CheckAndSetMagneticEdges(boardItem, loc);

            e.Handled = true;
        }

        /// <summary>
        /// Bit flags recording which way the dragged item has already been moved by a magnet;
        /// Up/Down belong to the vertical axis and Left/Right to the horizontal.
        /// </summary>
        [Flags]
        private enum MagneticSnapDirection {
            SnapNone = 0,
            SnapLeft = 1,
            SnapRight = 2,
            SnapUp = 4,
            SnapDown = 8
        }

        /// <summary>
        /// Walks every other board item and pulls the point loc onto nearby edges, then stores the
        /// result as the item's location. loc is a struct copy that the helpers change through ref,
        /// so snaps from several satellites add up before the single assignment at the end.
        /// </summary>
        private void CheckAndSetMagneticEdges(CanvasBoardItem i, Point loc) {
            MagneticSnapDirection flags = MagneticSnapDirection.SnapNone;

            foreach (CanvasBoardItem satelliteItem in CanvasBoardViewModel.BoardItems) {
                if (satelliteItem != i) {
                    // Top/bottom alignment is tried only until the vertical axis has snapped once;
                    // later satellites cannot move it again through this branch.
                    if ((flags & (MagneticSnapDirection.SnapUp | MagneticSnapDirection.SnapDown)) == 0) {
                        flags |= CheckAndSetHorizontalEdges(i, satelliteItem, ref loc);
                    }

                    // Left/right alignment likewise stops after the first side snap.
                    if ((flags & (MagneticSnapDirection.SnapLeft | MagneticSnapDirection.SnapRight)) == 0) {
                        flags |= CheckAndSetVerticalEdges(i, satelliteItem, ref loc);

                        // A side snap shifts loc.X, which can change whether the item now overlaps
                        // this satellite horizontally, so top/bottom edges are checked again
                        // against the same satellite; this call runs even if a vertical snap
                        // already happened.
                        if ((flags & (MagneticSnapDirection.SnapLeft | MagneticSnapDirection.SnapRight)) != 0) {
                            flags |= CheckAndSetHorizontalEdges(i, satelliteItem, ref loc);
                        }
                    }
                }
            }

            // An empty board, or no edges in range, leaves loc as the bounded mouse point.
            i.CurrentLocation = loc;
        }

        /// <summary>
        /// Aligns the dragged item's top or bottom edge with the satellite's top or bottom when
        /// their horizontal spans overlap. The item's top edge is tried first, against the
        /// satellite's top and then its bottom; only if neither matches is the item's bottom edge
        /// tried. Returns SnapDown for a positive shift and SnapUp otherwise, including a shift of
        /// exactly zero.
        /// </summary>
        private MagneticSnapDirection CheckAndSetHorizontalEdges(CanvasBoardItem item, CanvasBoardItem satelliteItem, ref Point loc) {
            double offset = double.NaN;

            MagneticSnapDirection flag = MagneticSnapDirection.SnapNone;

            // Example: item top at 100, satellite top at 108, X spans overlapping: d is 8, which
            // is under 15, so loc moves down 8 and the result is SnapDown.
            if (TryHorizontalMagneticEdge(
                loc.X, loc.X + item.Width,
                satelliteItem.CurrentLocation.X, satelliteItem.CurrentLocation.X + satelliteItem.Width,
                loc.Y, satelliteItem.CurrentLocation.Y,
                out offset)) {
                loc.Offset(0.0d, offset);
            } else if (TryHorizontalMagneticEdge(
                loc.X, loc.X + item.Width,
                satelliteItem.CurrentLocation.X, satelliteItem.CurrentLocation.X + satelliteItem.Width,
                loc.Y, satelliteItem.CurrentLocation.Y + satelliteItem.Height,
                out offset)) {
                loc.Offset(0.0d, offset);
            }

            // A failed try sets offset to NaN through its out parameter, which is how a missed
            // top-edge match is detected here.
            if (double.IsNaN(offset)) {
                if (TryHorizontalMagneticEdge(
                    loc.X, loc.X + item.Width,
                    satelliteItem.CurrentLocation.X, satelliteItem.CurrentLocation.X + satelliteItem.Width,
                    loc.Y + item.Height, satelliteItem.CurrentLocation.Y,
                    out offset)) {
                    loc.Offset(0.0d, offset);
                } else if (TryHorizontalMagneticEdge(
                    loc.X, loc.X + item.Width,
                    satelliteItem.CurrentLocation.X, satelliteItem.CurrentLocation.X + satelliteItem.Width,
                    loc.Y + item.Height, satelliteItem.CurrentLocation.Y + satelliteItem.Height,
                    out offset)) {
                    loc.Offset(0.0d, offset);
                }
            }

            if (!double.IsNaN(offset)) {
                flag = offset > 0 ? MagneticSnapDirection.SnapDown : MagneticSnapDirection.SnapUp;
            }

            return flag;
        }

        /// <summary>
        /// Same scheme on the other axis: when the vertical spans overlap, the item's left edge is
        /// tried against the satellite's left and then right edge, and only then its right edge; a
        /// positive shift reports SnapRight, zero or negative reports SnapLeft.
        /// </summary>
        private MagneticSnapDirection CheckAndSetVerticalEdges(CanvasBoardItem item, CanvasBoardItem satelliteItem, ref Point loc) {
            double offset = double.NaN;

            MagneticSnapDirection flag = MagneticSnapDirection.SnapNone;

            if (TryVerticalMagneticEdge(
                loc.Y, loc.Y + item.Height,
                satelliteItem.CurrentLocation.Y, satelliteItem.CurrentLocation.Y + satelliteItem.Height,
                loc.X, satelliteItem.CurrentLocation.X,
                out offset)) {
                loc.Offset(offset, 0.0d);
            } else if (TryVerticalMagneticEdge(
                loc.Y, loc.Y + item.Height,
                satelliteItem.CurrentLocation.Y, satelliteItem.CurrentLocation.Y + satelliteItem.Height,
                loc.X, satelliteItem.CurrentLocation.X + satelliteItem.Width,
                out offset)) {
                loc.Offset(offset, 0.0d);
            }

            if (double.IsNaN(offset)) {
                if (TryVerticalMagneticEdge(
                    loc.Y, loc.Y + item.Height,
                    satelliteItem.CurrentLocation.Y, satelliteItem.CurrentLocation.Y + satelliteItem.Height,
                    loc.X + item.Width, satelliteItem.CurrentLocation.X,
                    out offset)) {
                    loc.Offset(offset, 0.0d);
                } else if (TryVerticalMagneticEdge(
                    loc.Y, loc.Y + item.Height,
                    satelliteItem.CurrentLocation.Y, satelliteItem.CurrentLocation.Y + satelliteItem.Height,
                    loc.X + item.Width, satelliteItem.CurrentLocation.X + satelliteItem.Width,
                    out offset)) {
                    loc.Offset(offset, 0.0d);
                }
            }

            if (!double.IsNaN(offset)) {
                flag = offset > 0 ? MagneticSnapDirection.SnapRight : MagneticSnapDirection.SnapLeft;
            }

            return flag;
        }

        /// <summary>
        /// Checks one pair of horizontal edges. The X spans must overlap or touch, and the vertical
        /// distance from edge one to edge two must be under MagneticEdgeRange; the signed distance
        /// is returned as the shift to apply to edge one.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool TryHorizontalMagneticEdge(double e1X1, double e1X2, double e2X1, double e2X2, double e1Y, double e2Y, out double offset) {
            bool isSnapped = false;
            offset = double.NaN;

            // Inclusive interval test: [e1X1, e1X2] and [e2X1, e2X2] share at least one point, so
            // spans that only touch at an end still count.
            if (e1X1 <= e2X2 && e2X1 <= e1X2) {
                double d = e2Y - e1Y;

                if (Math.Abs(d) < MagneticEdgeRange) {
                    offset = d;
                    return true;
                }
            }

            return isSnapped;
        }

        /// <summary>
        /// Vertical counterpart: the Y spans must overlap, then the X distance decides; the signed
        /// distance e2X minus e1X is the shift that puts edge one on edge two.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool TryVerticalMagneticEdge(double e1Y1, double e1Y2, double e2Y1, double e2Y2, double e1X, double e2X, out double offset) {
            bool isSnapped = false;

            offset = double.NaN;

            if (e1Y1 <= e2Y2 && e2Y1 <= e1Y2) {
                double d = e2X - e1X;

                if (Math.Abs(d) < MagneticEdgeRange) {
                    offset = d;
                   return true;
                }
            }

            return isSnapped;
        }

        /// <summary>
        /// Runs once per rendered frame during an unlocked drag. Each of the four viewport bands
        /// scrolls toward its edge at a speed proportional to how deep the mouse is in the band; in
        /// a corner both axes scroll.
        /// </summary>
        private void CheckAutoScroll(object sender, EventArgs e) {
            double timerSeconds = FrameTimer.Elapsed.TotalSeconds;
            // Restarting each frame makes timerSeconds the time since the previous frame, or since
            // the press for the first frame.
            FrameTimer.Restart();

            Point mouseLoc = Mouse.GetPosition(CanvasScroller);

            if (mouseLoc.X < AUTO_SCROLL_REGION_SIZE) {
                // Example: the mouse at X 10 gives percent 0.8; with a 16 ms frame the view
                // scrolls 0.016 * 1000 * 0.8 = 12.8 units left. At X 0 or past the left edge the
                // Max clamp makes percent 1, full speed.
                double percent = 1 - (Math.Max(mouseLoc.X, 0) / AUTO_SCROLL_REGION_SIZE);
                double pos = CanvasScroller.HorizontalOffset - (timerSeconds * AUTO_SCROLL_DELTA * percent);
                CanvasScroller.ScrollToHorizontalOffset(pos);
            }

            if (mouseLoc.Y < AUTO_SCROLL_REGION_SIZE) {
                double percent = 1 - (Math.Max(mouseLoc.Y, 0) / AUTO_SCROLL_REGION_SIZE);
                double pos = CanvasScroller.VerticalOffset - (timerSeconds * AUTO_SCROLL_DELTA * percent);
                CanvasScroller.ScrollToVerticalOffset(pos);
            }

            if (mouseLoc.X > CanvasScroller.ViewportWidth - AUTO_SCROLL_REGION_SIZE) {
                // Mirror of the left band: the distance from the right viewport edge replaces the
                // mouse X, so a mouse at ViewportWidth - 10 also gives percent 0.8.
                double percent = 1 - (Math.Max(CanvasScroller.ViewportWidth - mouseLoc.X, 0) / AUTO_SCROLL_REGION_SIZE);
                double pos = CanvasScroller.HorizontalOffset + (timerSeconds * AUTO_SCROLL_DELTA * percent);
                CanvasScroller.ScrollToHorizontalOffset(pos);
            }

            if (mouseLoc.Y > CanvasScroller.ViewportHeight - AUTO_SCROLL_REGION_SIZE) {
                double percent = 1 - (Math.Max(CanvasScroller.ViewportHeight - mouseLoc.Y, 0) / AUTO_SCROLL_REGION_SIZE);
                double pos = CanvasScroller.VerticalOffset + timerSeconds * AUTO_SCROLL_DELTA * percent;
                CanvasScroller.ScrollToVerticalOffset(pos);
            }
        }
        #endregion

        #region Interface Implementation
        /// <summary>
        /// Any item view model is accepted here; the AddItem paths filter by visibility and type.
        /// </summary>
        public bool AcceptsItem(object pItem) {
            return pItem is IBaseItemViewModel;
        }

        /// <summary>
        /// Places a visible tune item at the board's first free location through the view model,
        /// ignoring any drop point. Nothing is awaited, so the task is complete on return and its
        /// result is always null; other item types are ignored.
        /// </summary>
        public async Task<FrameworkElement> AddItem(object pItem) {
            if (pItem is BaseTuneItemViewModel item && item.IsVisible) {
                CanvasBoardViewModel.AddItemAtFirstAvailableLocation(item, DefaultItemTitleBarMaxHeight, DefaultItemTitleBarMaxHeight);
            }
            return null;
        }

        /// <summary>
        /// Single drop: hidden tune items are ignored; anything else is queued in TuningItems with
        /// the drop point measured in inner-canvas coordinates.
        /// </summary>
        public void AddItem(PowerCalDropArgs args) {
            if (args.DropObject is IBaseTuneItemViewModel tuneItem && !tuneItem.IsVisible) {
                return;
            }

            Point pt = args.DragEventArgs.GetPosition(_containerCanvas);
            CanvasBoardViewModel.TuningItems.Add(new Tuple<IBaseItemViewModel, Point>(args.DropObject as IBaseItemViewModel, pt));
        }

        /// <summary>
        /// Multi-drop: every item starts from the first item's drop point and fans out diagonally.
        /// Hidden tune items are skipped, scalar tune items are collected and added together
        /// afterwards, PID items are wrapped in a new gauge group, and each remaining item is
        /// queued at its own offset. An empty list does nothing.
        /// </summary>
        public void AddItems(List<PowerCalDropArgs> items) {
            if (items.Count > 0) {
                List<PowerCalDropArgs> scalarItems = new List<PowerCalDropArgs>();
                Point pt = items[0].DragEventArgs.GetPosition(_containerCanvas);
                double x = pt.X, y = pt.Y;

                for (int i = 0; i < items.Count; i++) {
                    if (items[i].DropObject is IBaseTuneItemViewModel item && !item.IsVisible) {
                        continue;
                    }

                    if (items[i].DropObject is BaseScalarTuneItemViewModel) {
                        scalarItems.Add(items[i]);
                        continue;
                    }

                    var dropObject = items[i].DropObject as IBaseItemViewModel;
                    // A PID is not placed directly; it becomes a gauge group holding one digital
                    // gauge built from that PID.
                    if (items[i].DropObject is IBasePidItemViewModel pidItem) {
                        // Convert the pid to a gauge group item
                        GaugeGroupViewModel gaugeGroup = new GaugeGroupViewModel();
                        gaugeGroup.AddNewGaugeItemFromPid(pidItem, DataLogging.Common.PidData.ChartTypes.DigitalGauge);
                        dropObject = gaugeGroup;
                    }

                    // Add the tuning item
                    var boardItem = new Tuple<IBaseItemViewModel, Point>(dropObject, new Point(x, y));

                    //Increment the x and y position
                    x += ItemTitleBarMinHeight * 2;
                    // Each placed item moves the next by twice the title bar minimum on both axes;
                    // with the default 25 that is 50, so a drop at (100, 100) places three items
                    // at (100, 100), (150, 150) and (200, 200). Skipped and scalar items do not
                    // advance the position.
                    y += ItemTitleBarMinHeight * 2;

                    // Invoke waits until the UI dispatcher has run the add at Input priority, so
                    // items are appended in list order.
                    Dispatcher.Invoke(() => {
                        CanvasBoardViewModel.TuningItems.Add(boardItem);
                    }, System.Windows.Threading.DispatcherPriority.Input);
                }

                // All scalars share the point after the last placed item, (250, 250) in the
                // example above, and are added in one batch.
                AddScalarItems(scalarItems, new Point(x, y));
            }
        }

        /// <summary>
        /// Builds one (view model, point) pair per scalar, all at the same position, and appends
        /// them with a single AddRange on the UI dispatcher; an empty list adds nothing.
        /// </summary>
        private void AddScalarItems(List<PowerCalDropArgs> scalarItems, Point position) {
            var lTmp = new Tuple<IBaseItemViewModel, Point>[scalarItems.Count];

            if (lTmp.Length > 0) {
                PowerCalDropArgs item;

                for (int i = 0; i < lTmp.Length; i++) {
                    item = scalarItems[i];
                    lTmp[i] = new Tuple<IBaseItemViewModel, Point>(item.DropObject as IBaseItemViewModel, position);
                }

                Dispatcher.Invoke(() => {
                    CanvasBoardViewModel.TuningItems.AddRange(lTmp);
                }, System.Windows.Threading.DispatcherPriority.Input);
            }
        }
        #endregion

        #region Resize Drag Event handling code
        /// <summary>
        /// For a locked item the drag start is marked handled and the No cursor shown; each delta
        /// handler also returns early for locked items, so their size never changes.
        /// </summary>
        private void Thumb_DragStarted(object sender, DragStartedEventArgs e) {
            if (((FrameworkElement)sender)?.DataContext is CanvasBoardItem { IsLocked: true }) {
                e.Handled = true;
                Cursor = Cursors.No;
            }
        }

        /// <summary>
        /// Snaps all four edges to the grid. The left and top steps keep the opposite edge fixed,
        /// so the order of the four calls does not change the result.
        /// </summary>
        private void ResizeAllEdgesToGrid(CanvasBoardItem boardItem) {
            ResizeTopToGrid(boardItem);
            ResizeRightToGrid(boardItem);
            ResizeBottomToGrid(boardItem);
            ResizeLeftToGrid(boardItem);
        }

        /// <summary>
        /// Moves the left edge to the nearest grid line while the right edge stays fixed: X 103
        /// rounds to 105, change is 2, so the width shrinks by 2 and X becomes 105.
        /// </summary>
        private void ResizeLeftToGrid(CanvasBoardItem boardItem) {
            double change = Math.Round(boardItem.CurrentLocation.X / SNAP_TO_GRID_PIXEL_COUNT) * SNAP_TO_GRID_PIXEL_COUNT - boardItem.CurrentLocation.X;

            boardItem.Width -= change;
            boardItem.CurrentLocation = new Point(boardItem.CurrentLocation.X + change, boardItem.CurrentLocation.Y);
        }

        /// <summary>
        /// Top counterpart: Y and height change by opposite amounts, keeping the bottom edge in
        /// place.
        /// </summary>
        private void ResizeTopToGrid(CanvasBoardItem boardItem) {
            double change = Math.Round(boardItem.CurrentLocation.Y / SNAP_TO_GRID_PIXEL_COUNT) * SNAP_TO_GRID_PIXEL_COUNT - boardItem.CurrentLocation.Y;

            boardItem.Height -= change;
            boardItem.CurrentLocation = new Point(boardItem.CurrentLocation.X, boardItem.CurrentLocation.Y + change);
        }

        /// <summary>
        /// Moves the right edge to the nearest grid line by changing only the width: X 100 with
        /// width 247 gives an edge at 347, rounded to 345, so the width becomes 245.
        /// </summary>
        private void ResizeRightToGrid(CanvasBoardItem boardItem) {
            double edge = boardItem.CurrentLocation.X + boardItem.Width;
            double change = Math.Round(edge / SNAP_TO_GRID_PIXEL_COUNT) * SNAP_TO_GRID_PIXEL_COUNT - edge;
            boardItem.Width += change;
        }

        /// <summary>
        /// Bottom counterpart; only the height changes.
        /// </summary>
        private void ResizeBottomToGrid(CanvasBoardItem boardItem) {
            double edge = boardItem.CurrentLocation.Y + boardItem.Height;
            double change = Math.Round(edge / SNAP_TO_GRID_PIXEL_COUNT) * SNAP_TO_GRID_PIXEL_COUNT - edge;
            boardItem.Height += change;
        }

        /// <summary>
        /// Corner handles run two side handlers with the same delta; ResizeStarted runs here first,
        /// so the side handlers see IsResizing set and keep the corner thumb's cursor as the one to
        /// restore.
        /// </summary>
        private void ResizeTopLeft_DragDelta(object sender, DragDeltaEventArgs e) {
            if (!IsResizing) {
                ResizeStarted(sender, e);
            }

            ResizeLeft_DragDelta(sender, e);
            ResizeTop_DragDelta(sender, e);
        }

        private void ResizeTopRight_DragDelta(object sender, DragDeltaEventArgs e) {
            if (!IsResizing) {
                ResizeStarted(sender, e);
            }

            ResizeRight_DragDelta(sender, e);
            ResizeTop_DragDelta(sender, e);
        }

        private void ResizeBottomLeft_DragDelta(object sender, DragDeltaEventArgs e) {
            if (!IsResizing) {
                ResizeStarted(sender, e);
            }

            ResizeLeft_DragDelta(sender, e);
            ResizeBottom_DragDelta(sender, e);
        }

        private void ResizeBottomRight_DragDelta(object sender, DragDeltaEventArgs e) {
            if (!IsResizing) {
                ResizeStarted(sender, e);
            }

            ResizeRight_DragDelta(sender, e);
            ResizeBottom_DragDelta(sender, e);
        }

        /// <summary>
        /// Drags the left edge: the location moves by the delta while the width changes by the
        /// opposite amount, so the right edge stays put. The delta is first limited so X never goes
        /// below zero, then adjusted by magnets against every other item's left and right edges.
        /// </summary>
        private void ResizeLeft_DragDelta(object sender, DragDeltaEventArgs e) {
            if (!IsResizing) {
                ResizeStarted(sender, e);
            }

            CanvasBoardItem boardItem = ((FrameworkElement)sender).DataContext as CanvasBoardItem;
            double xChange = e.HorizontalChange;
            if (boardItem.IsLocked) return;

            // Make sure it doesn't go below zero
            if (boardItem.CurrentLocation.X + xChange < 0.0d) {
                // Example: X 30 dragged by -50 is limited to -30, landing exactly on zero.
                xChange = -boardItem.CurrentLocation.X;
            }

            double d = 0.0d;
            // Each satellite may add its own correction, and corrections from several satellites
            // add up on xChange. Example: X 100 and delta -20 put the edge at 80; a satellite
            // whose right edge is at 72 and which overlaps vertically gives d = -8, so xChange is
            // -28, the width grows by 28 and X becomes 72.
            foreach (CanvasBoardItem satelliteItem in CanvasBoardViewModel.BoardItems) {
                if (satelliteItem != boardItem) {
                    if (TryVerticalMagneticEdge(boardItem.CurrentLocation.Y, boardItem.CurrentLocation.Y + boardItem.Height,
                        satelliteItem.CurrentLocation.Y, satelliteItem.CurrentLocation.Y + satelliteItem.Height,
                        boardItem.CurrentLocation.X + xChange, satelliteItem.CurrentLocation.X,
                        out d)) {
                        xChange += d;
                    } else if (TryVerticalMagneticEdge(boardItem.CurrentLocation.Y, boardItem.CurrentLocation.Y + boardItem.Height,
                             satelliteItem.CurrentLocation.Y, satelliteItem.CurrentLocation.Y + satelliteItem.Height,
                             boardItem.CurrentLocation.X + xChange, satelliteItem.CurrentLocation.X + satelliteItem.Width,
                             out d)) {
                        xChange += d;
                    }
                }
            }

            double width = boardItem.Width - xChange;

            // Is it smaller than minimum width?
            if (width < boardItem.MinWidth)
                return; // Cannot go below minimum width

            // Over the maximum, the delta is dropped, the flag set and the thumb shows No. Once
            // the width is back in range, the resizing cursor is restored only if the height flag
            // is clear; otherwise the width flag is cleared and the No cursor stays until a height
            // delta is back in range.
            if (width > boardItem.MaxWidth) {
                ExceededMaxWidth = true;
                (sender as Thumb).Cursor = Cursors.No;
                return;
            } else {
                if (!ExceededMaxHeight) {
                    (sender as Thumb).Cursor = LastResizingCursor;
                } else {
                    ExceededMaxWidth = false;
                }
            }

            // New width is okay
            boardItem.Width = width;

            // Move the start position to make it appear that we are actually dragging the edge
            boardItem.CurrentLocation = new Point(boardItem.CurrentLocation.X + xChange, boardItem.CurrentLocation.Y);
        }

        /// <summary>
        /// Top-edge drag, the vertical counterpart of the left edge: Y moves by the delta, the
        /// height by the opposite amount, Y is kept at or above zero, and the top edge is pulled
        /// toward other items' top and bottom edges.
        /// </summary>
        private void ResizeTop_DragDelta(object sender, DragDeltaEventArgs e) {
            if (!IsResizing) {
                ResizeStarted(sender, e);
            }

            CanvasBoardItem boardItem = ((FrameworkElement)sender).DataContext as CanvasBoardItem;
            double yChange = e.VerticalChange;
            if (boardItem.IsLocked) return;

            // Make sure it doesn't go below zero
            if (boardItem.CurrentLocation.Y + yChange < 0.0d) {
                yChange = -boardItem.CurrentLocation.Y;
            }

            double d = 0.0d;
            foreach (CanvasBoardItem satelliteItem in CanvasBoardViewModel.BoardItems) {
                if (satelliteItem != boardItem) {
                    if (TryHorizontalMagneticEdge(boardItem.CurrentLocation.X, boardItem.CurrentLocation.X + boardItem.Width,
                        satelliteItem.CurrentLocation.X, satelliteItem.CurrentLocation.X + satelliteItem.Width,
                        boardItem.CurrentLocation.Y + yChange, satelliteItem.CurrentLocation.Y,
                        out d)) {
                        yChange += d;
                    } else if (TryVerticalMagneticEdge(boardItem.CurrentLocation.X, boardItem.CurrentLocation.X + boardItem.Width,
                             satelliteItem.CurrentLocation.X, satelliteItem.CurrentLocation.X + satelliteItem.Width,
                             boardItem.CurrentLocation.Y + yChange, satelliteItem.CurrentLocation.Y + satelliteItem.Height,
                             out d)) {
                        yChange += d;
                    }
                }
            }

            double height = boardItem.Height - yChange;

            // Is it smaller than minimum height?
            if (height < boardItem.MinHeight)
                return; // Cannot go below minimum height

            if (height > boardItem.MaxHeight) {
                ExceededMaxHeight = true;
                (sender as Thumb).Cursor = Cursors.No;
                return;
            } else {
                if (!ExceededMaxWidth) {
                    (sender as Thumb).Cursor = LastResizingCursor;
                } else {
                    ExceededMaxHeight = false;
                }
            }

            // New height is okay
            boardItem.Height = height;

            // Move the start position to make it appear that we are actually dragging the edge
            boardItem.CurrentLocation = new Point(boardItem.CurrentLocation.X, boardItem.CurrentLocation.Y + yChange);
        }

        /// <summary>
        /// Right-edge drag changes only the width. A delta that would push the right edge past the
        /// board's MaxWidth is set to zero rather than shortened, so the edge stays where it was;
        /// magnets can still pull it toward other items' left and right edges.
        /// </summary>
        private void ResizeRight_DragDelta(object sender, DragDeltaEventArgs e) {
            if (!IsResizing) {
                ResizeStarted(sender, e);
            }

            CanvasBoardItem boardItem = ((FrameworkElement)sender).DataContext as CanvasBoardItem;
            double xChange = e.HorizontalChange;
            if (boardItem.IsLocked) return;

            // Make sure it doesn't go beyond end
            if (boardItem.CurrentLocation.X + boardItem.Width + xChange > MaxWidth) {
                // Example: X 3400, width 400, delta 50: the edge would reach 3850, past 3840, so
                // xChange is 0 and, unless a magnet fires, the width stays 400.
                xChange = 0;
            }

            double d = 0.0d;
            foreach (CanvasBoardItem satelliteItem in CanvasBoardViewModel.BoardItems) {
                if (satelliteItem != boardItem) {
                    if (TryVerticalMagneticEdge(boardItem.CurrentLocation.Y, boardItem.CurrentLocation.Y + boardItem.Height,
                        satelliteItem.CurrentLocation.Y, satelliteItem.CurrentLocation.Y + satelliteItem.Height,
                        boardItem.CurrentLocation.X + boardItem.Width + xChange, satelliteItem.CurrentLocation.X,
                        out d)) {
                        xChange += d;
                    } else if (TryVerticalMagneticEdge(boardItem.CurrentLocation.Y, boardItem.CurrentLocation.Y + boardItem.Height,
                             satelliteItem.CurrentLocation.Y, satelliteItem.CurrentLocation.Y + satelliteItem.Height,
                             boardItem.CurrentLocation.X + boardItem.Width + xChange, satelliteItem.CurrentLocation.X + satelliteItem.Width,
                             out d)) {
                        xChange += d;
                    }
                }
            }

            double width = boardItem.Width + xChange;

            // Is it smaller than minimum width?
            if (width < boardItem.MinWidth)
                return; // Cannot go below minimum width

            if (width > boardItem.MaxWidth) {
                ExceededMaxWidth = true;
                (sender as Thumb).Cursor = Cursors.No;
                return;
            } else {
                if (!ExceededMaxHeight) {
                    (sender as Thumb).Cursor = LastResizingCursor;
                } else {
                    ExceededMaxWidth = false;
                }
            }

            // New width is okay
            boardItem.Width = width;
        }

        /// <summary>
        /// Bottom-edge drag, the height counterpart of the right edge: the delta is set to zero
        /// past MaxHeight, and magnets act on other items' top and bottom edges.
        /// </summary>
        private void ResizeBottom_DragDelta(object sender, DragDeltaEventArgs e) {
            if (!IsResizing) {
                ResizeStarted(sender, e);
            }

            CanvasBoardItem boardItem = ((FrameworkElement)sender).DataContext as CanvasBoardItem;
            double yChange = e.VerticalChange;
            if (boardItem.IsLocked) return;

            // Make sure it doesn't go beyond end
            if (boardItem.CurrentLocation.Y + boardItem.Height + yChange > MaxHeight) {
                yChange = 0;
            }

            double d = 0.0d;
            foreach (CanvasBoardItem satelliteItem in CanvasBoardViewModel.BoardItems) {
                if (satelliteItem != boardItem) {
                    if (TryHorizontalMagneticEdge(boardItem.CurrentLocation.X, boardItem.CurrentLocation.X + boardItem.Width,
                        satelliteItem.CurrentLocation.X, satelliteItem.CurrentLocation.X + satelliteItem.Width,
                        boardItem.CurrentLocation.Y + boardItem.Height + yChange, satelliteItem.CurrentLocation.Y,
                        out d)) {
                        yChange += d;
                    } else if (TryVerticalMagneticEdge(boardItem.CurrentLocation.X, boardItem.CurrentLocation.X + boardItem.Width,
                             satelliteItem.CurrentLocation.X, satelliteItem.CurrentLocation.X + satelliteItem.Width,
                             boardItem.CurrentLocation.Y + boardItem.Height + yChange, satelliteItem.CurrentLocation.Y + satelliteItem.Height,
                             out d)) {
                        yChange += d;
                    }
                }
            }

            double height = boardItem.Height + yChange;

            // Is it smaller than minimum height?
            if (height < boardItem.MinHeight)
                return; // Cannot go below minimum height

            if (height > boardItem.MaxHeight) {
                ExceededMaxHeight = true;
                (sender as Thumb).Cursor = Cursors.No;
                return;
            } else {
                if (!ExceededMaxWidth) {
                    (sender as Thumb).Cursor = LastResizingCursor;
                } else {
                    ExceededMaxHeight = false;
                }
            }

            // New height is okay
            boardItem.Height = height;
        }

        /// <summary>
        /// On release each handle snaps only the edges it moved, then clears the resize state.
        /// </summary>
        private void ResizeLeft_DragCompleted(object sender, DragCompletedEventArgs e) {
            CanvasBoardItem boardItem = ((FrameworkElement)sender).DataContext as CanvasBoardItem;

            ResizeLeftToGrid(boardItem);
            ResizeCompleted(sender, e);
        }

        private void ResizeTop_DragCompleted(object sender, DragCompletedEventArgs e) {
            CanvasBoardItem boardItem = ((FrameworkElement)sender).DataContext as CanvasBoardItem;

            ResizeTopToGrid(boardItem);
            ResizeCompleted(sender, e);
        }

        private void ResizeRight_DragCompleted(object sender, DragCompletedEventArgs e) {
            CanvasBoardItem boardItem = ((FrameworkElement)sender).DataContext as CanvasBoardItem;

            ResizeRightToGrid(boardItem);
            ResizeCompleted(sender, e);
        }

        private void ResizeBottom_DragCompleted(object sender, DragCompletedEventArgs e) {
            CanvasBoardItem boardItem = ((FrameworkElement)sender).DataContext as CanvasBoardItem;

            ResizeBottomToGrid(boardItem);
            ResizeCompleted(sender, e);
        }

        private void ResizeTopLeft_DragCompleted(object sender, DragCompletedEventArgs e) {
            CanvasBoardItem boardItem = ((FrameworkElement)sender).DataContext as CanvasBoardItem;

            ResizeTopToGrid(boardItem);
            ResizeLeftToGrid(boardItem);
            ResizeCompleted(sender, e);
        }

        private void ResizeTopRight_DragCompleted(object sender, DragCompletedEventArgs e) {
            CanvasBoardItem boardItem = ((FrameworkElement)sender).DataContext as CanvasBoardItem;

            ResizeTopToGrid(boardItem);
            ResizeRightToGrid(boardItem);
            ResizeCompleted(sender, e);
        }

        private void ResizeBottomLeft_DragCompleted(object sender, DragCompletedEventArgs e) {
            CanvasBoardItem boardItem = ((FrameworkElement)sender).DataContext as CanvasBoardItem;

            ResizeBottomToGrid(boardItem);
            ResizeLeftToGrid(boardItem);
            ResizeCompleted(sender, e);
        }

        private void ResizeBottomRight_DragCompleted(object sender, DragCompletedEventArgs e) {
            CanvasBoardItem boardItem = ((FrameworkElement)sender).DataContext as CanvasBoardItem;

            ResizeBottomToGrid(boardItem);
            ResizeRightToGrid(boardItem);
            ResizeCompleted(sender, e);
        }

        /// <summary>
        /// Set by the first drag delta of a resize and cleared on completion, so ResizeStarted runs
        /// once per drag.
        /// </summary>
        private bool IsResizing = false;
        /// <summary>
        /// The thumb's cursor from the start of the drag, restored after a No cursor and on
        /// completion.
        /// </summary>
        private Cursor LastResizingCursor = null;

        private void ResizeStarted(object sender, DragDeltaEventArgs e) {
            IsResizing = true;
            LastResizingCursor = (sender as Thumb).Cursor;
        }

        /// <summary>
        /// Set while a delta exceeds the item's maximum on that axis; each side handler may clear
        /// the other axis's flag, and both are reset on completion.
        /// </summary>
        private bool ExceededMaxHeight;
        private bool ExceededMaxWidth;

        /// <summary>
        /// Must run at the end of every resize; otherwise IsResizing stays set and the next drag
        /// would not record its own cursor in LastResizingCursor.
        /// </summary>
        private void ResizeCompleted(object sender, DragCompletedEventArgs e) {
            IsResizing = false;
            (sender as Thumb).Cursor = LastResizingCursor;
            ExceededMaxWidth = false;
            ExceededMaxHeight = false;
        }
        #endregion

        // This event is needed to the track the unselected and selected event of a CanvasBoardItem.
        private void CanvasBoardItemGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            CanvasBoardItem canvasBoardItem = ((FrameworkElement)sender).DataContext as CanvasBoardItem;

            // Pressing the item that is already selected raises no event and does not change the
            // order.
            if (SelectedItem == canvasBoardItem)
                return;

            CanvasBoardViewModel.BringItemFront(canvasBoardItem);

            // The event carries the old selection because SelectedItem is replaced only on the
            // next line; the old value is null when nothing was selected before.
            SelectedItemChanged?.Invoke(this, new SelectedItemChangedArgs(SelectedItem, canvasBoardItem));
            SelectedItem = canvasBoardItem;

            EnhancedFocusScope.SetFocusOnActiveElementInScope(sender as UIElement);
        }
        
        /// <summary>
        /// Wires each item's visual when it loads: graph and swap commands, the function view's
        /// minimum width, the split panel reference and saved display state, and the map's parent
        /// UID. Only items whose Width is still NaN then get a default size, the board limits and
        /// type-based minimums; sized items keep their stored size and limits.
        /// </summary>
        private void CanvasBoardItemGrid_Loaded(object sender, RoutedEventArgs e) {
            var canvasBoardItemGrid = sender as DependencyObject;

            var canvasBoardItem = canvasBoardItemGrid as FrameworkElement;
            CanvasBoardItem item = canvasBoardItem.DataContext as CanvasBoardItem;

            LoadGraphAndSwapCommands(canvasBoardItemGrid);

            // Save off the minimum collapsed utility width.Currently this is derived in FunctionViewEx but can be moved to a model interface at a later time.
            SaveMinimumCollapsedViewWidth(canvasBoardItemGrid, item);

            SetSplitPanelViewReference(canvasBoardItemGrid, item);

            ApplySavedSplitPanelViewDisplayState(item);

            //Set the ParentUDI where needed
            SetMapUID(item.BoardItemUid, canvasBoardItemGrid);

            if (!Double.IsNaN(item.Width)) {
                return;
            }

            //default sizes using the rendered height and width
            double theHeight = canvasBoardItem.ActualHeight + CONTAINER_PADDING;
            // The default size is the rendered size plus 15 padding on each axis, capped at the
            // board limits; a 400 by 1000 render becomes 415 by 1015.
            double theWidth = canvasBoardItem.ActualWidth + CONTAINER_PADDING;

            // Neither of the values can exceed the board maximums
            item.Height = (theHeight > this.MaxHeight) ? MaxHeight : theHeight;
            item.Width = (theWidth > this.MaxWidth) ? MaxWidth : theWidth;

            // Take care of Snapping to grid and bounding
            RepositionToGrid(item);

            // Now that it has been snapped it, the location should be updated
            Point p = item.CurrentLocation;
            
            // Set min and max height and width for Container
            if (item.Content is ScalarViewModel) {
                // Scalars don't need a max height and width as the content isn't resizable.
                // The default max height and width should be fine to allow the board item to be "dropped" on the board.
            } else {
                item.MaxHeight = MaxHeight;
                item.MaxWidth = MaxWidth;
            }

            if (item.Content is IBasePidItemViewModel) {            // make sure this statement is evaluated before interfaces of other types
                // Set the overall minimums
                item.MinWidth = DefaultMinPidItemWidth;
                item.MinHeight = DefaultMinPidItemHeight;

            } else if (item.Content is GaugeGroupViewModel) {       // make sure this statement is evaluated before IGaugeContainer since it inherits from GaugeContainerViewModel which is also the direct model associated with GaugeZones
                item.MinWidth = DefaultMinGaugeGroupWidth;
                item.MinHeight = DefaultMinGaugeGroupHeight;

            } else if (item.Content is GaugeZoneViewModel) {
                item.MinWidth = DefaultMinGaugeZoneWidth;
                item.MinHeight = DefaultMinGaugeZoneHeight;

            } else {
                // Set the overall minimums
                item.MinWidth = DefaultMinTuneItemWidth;
                item.MinHeight = DefaultMinTuneItemHeight;
            }

            // If snapping has driven it out of bounds, move it back in bounds
            if (p.X < 0.0d)
                p.Offset(-p.X, 0.0d);
            // Example: a location of (-3, 12) snaps to (-5, 10), because -3 / 5 = -0.6 rounds to
            // -1; these lines move it to (0, 10).
            if (p.Y < 0.0d)
                p.Offset(0.0d, -p.Y);

            // p holds the snapped location, so writing it back keeps the grid alignment except
            // where the clamp moved a coordinate to zero.
            item.CurrentLocation = p;
        }

        /// <summary>
        /// Clears the callback and command set on load, so an unloaded function view no longer
        /// calls back into this board.
        /// </summary>
        private void CanvasBoardItemGrid_Unloaded(object sender, RoutedEventArgs e) {
            UnloadGraphAndSwapCommands(sender as DependencyObject);
        }

        #region Panning and Zooming
        private MouseHandlingMode _MouseHandlingMode;
        /// <summary>
        /// The press point in the zoom-and-pan control's coordinates, recorded on every press.
        /// </summary>
        private Point OrigZoomAndPanControlMouseDownPoint;
        /// <summary>
        /// The press point in content coordinates; panning compares later positions against it.
        /// </summary>
        private Point OrigContentMouseDownPoint;
        private MouseButton mouseButtonDown;

        /// <summary>
        /// Records every press, but only a left press while Space is held starts panning; the mouse
        /// capture keeps moves and the release arriving even outside the control.
        /// </summary>
        private void zoomAndPanControl_MouseDown(object sender, MouseButtonEventArgs e) {
            mouseButtonDown = e.ChangedButton;
            OrigZoomAndPanControlMouseDownPoint = e.GetPosition(zoomAndPanControl);
            OrigContentMouseDownPoint = e.GetPosition(ItemsContainer);

            if (mouseButtonDown == MouseButton.Left) {
                if (Keyboard.IsKeyDown(Key.Space)) {
                    MouseHandlingMode = MouseHandlingMode.Panning;
                    this.Cursor = Cursors.Hand;
                    zoomAndPanControl.CaptureMouse();
                    e.Handled = true;
                }
            } 
        }

        private void zoomAndPanControl_MouseUp(object sender, MouseButtonEventArgs e) {
            if (MouseHandlingMode == MouseHandlingMode.Panning) {
                zoomAndPanControl.ReleaseMouseCapture();
                MouseHandlingMode = MouseHandlingMode.None;
                this.Cursor = Cursors.Arrow;
                e.Handled = true;
            }
        }

        /// <summary>
        /// While panning, the mouse's current content position is compared with the content point
        /// under the original press; shifting the content offset by that difference keeps the
        /// original content point under the cursor.
        /// </summary>
        private void zoomAndPanControl_MouseMove(object sender, MouseEventArgs e) {
            if (MouseHandlingMode == MouseHandlingMode.Panning) {
                Point curContentMousePoint = e.GetPosition(_containerCanvas);
                Vector dragOffset = curContentMousePoint - OrigContentMouseDownPoint;

                // Example: pressed at content (200, 150) and now at (230, 140), offset X falls by
                // 30 and offset Y rises by 10.
                zoomAndPanControl.ContentOffsetX -= dragOffset.X;
                zoomAndPanControl.ContentOffsetY -= dragOffset.Y;
                e.Handled = true;
            } else if (MouseHandlingMode == MouseHandlingMode.Zooming) {
                Point curZoomAndPanControlMousePoint = e.GetPosition(zoomAndPanControl);
                Vector dragOffset = curZoomAndPanControlMousePoint - OrigZoomAndPanControlMouseDownPoint;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Space plus wheel scrolls vertically by the wheel delta; a standard notch is 120. Control
        /// alone, with no other modifier, zooms about the mouse in 0.1 steps; if Space and Control
        /// are both held, both actions run.
        /// </summary>
        private void zoomAndPanControl_MouseWheel(object sender, MouseWheelEventArgs e) {

            if (Keyboard.IsKeyDown(Key.Space)) {
                CanvasScroller.ScrollToVerticalOffset(CanvasScroller.VerticalOffset - e.Delta);
                e.Handled = true;
            }

            // Zoom when ctrl is held
            if (Keyboard.Modifiers == ModifierKeys.Control) {
                e.Handled = true;
                if (e.Delta > 0) {
                    var curContentMousePoint = e.GetPosition(ItemsContainer);
                    ZoomIn(curContentMousePoint);
                } else if (e.Delta < 0) {
                    var curContentMousePoint = e.GetPosition(ItemsContainer);
                    ZoomOut(curContentMousePoint);
                }
            }
        }

        /// <summary>
        /// Scale steps are added, not multiplied: from 1.0, zooming out goes to 0.9 and then 0.8.
        /// </summary>
        private void ZoomOut(Point contentZoomCenter) {
            zoomAndPanControl.ZoomAboutPoint(zoomAndPanControl.ContentScale - 0.1, contentZoomCenter);
        }

        private void ZoomIn(Point contentZoomCenter) {
            zoomAndPanControl.ZoomAboutPoint(zoomAndPanControl.ContentScale + 0.1, contentZoomCenter);
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application, so it is set while Space is down
        /// and cleared on key up and when the mouse leaves the control.
        /// </summary>
        private void CanvasScroller_PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Space) {
                Mouse.OverrideCursor = Cursors.Hand;
            }
        }

        private void CanvasScroller_PreviewKeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.Space) {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Re-evaluates the override on entry, because Space may have been pressed or released
        /// while the mouse was elsewhere.
        /// </summary>
        private void zoomAndPanControl_MouseEnter(object sender, MouseEventArgs e) {
            if (Keyboard.IsKeyDown(Key.Space)) {
                Mouse.OverrideCursor = Cursors.Hand;
            } else {
                Mouse.OverrideCursor = null;
            }
        }

        private void zoomAndPanControl_MouseLeave(object sender, MouseEventArgs e) {
            Mouse.OverrideCursor = null;
        }

#endregion
        /// <summary>
        /// Swaps an item between a compact size and an expanded size when its function view changes
        /// mode. The first branch saves the current size as the collapsed size and applies the
        /// stored expanded size; the other saves the expanded size and restores the collapsed one.
        /// The right and bottom edges are then snapped to the grid.
        /// </summary>
        private void AdjustSizeForSecondaryDisplayModeChange(CanvasBoardItem item) {
            if (item.Content is FunctionTuneItemViewModelEx itemViewModel) {

                //If transitioning to full (function edit) sceen, then...
                if (item.SplitPanelViewReference?.SecondaryDisplayMode == SecondaryDisplayMode.None) {

                    //Store off last box at this size so user can transition back to it.
                    item.CollapsedUtilityViewWidth = item.Width;
                    item.CollapsedUtilityViewHeight = item.Height;

                    //On first transition, or if the container was set smaller and then not grown, then... 
                    if (item.ExpandedUtilityViewWidth == 0 || item.ExpandedUtilityViewHeight == 0) {

                        //Initially set the height to be the collapsed height but whtat if the min height is
                        //smaller than the height set for the collapsed view, then use that height
                        item.ExpandedUtilityViewHeight = Math.Max(MinimumExpandedUtilityViewHeight, item.CollapsedUtilityViewHeight);

                        //We can safely assume the collapsed width needed will fit in the expanded height because the height when the
                        //window is maximized will be bigger than  MinimumExpandedUtilityViewHeight.
                        item.ExpandedUtilityViewWidth = item.ExpandedUtilityViewHeight + item.CollapsedUtilityViewMinimumVisibleWidth;
                    }

                    //Restore to from last full-screen size
                    item.Width = item.ExpandedUtilityViewWidth;
                    // Example: collapsed 300 by 200, no stored expanded size and a minimum visible
                    // width of 180 give height max(250, 200) = 250 and width 250 + 180 = 430.
                    item.Height = item.ExpandedUtilityViewHeight;

                    // Else if transitioning back to the widget/card ('None') view, then...
                } else {

                    //store off the current width and height so user an transition back to full-screen view
                   item.ExpandedUtilityViewWidth = item.Width;
                   item.ExpandedUtilityViewHeight = item.Height;

                    //restore to ('None') view
                    item.Width = item.CollapsedUtilityViewWidth;
                    item.Height = item.CollapsedUtilityViewHeight;
                }

                // Only the far edges move and the location stays, so the box grows or shrinks
                // toward the right and bottom.
                ResizeRightToGrid(item);
                ResizeBottomToGrid(item);
            }
        }

        /// <summary>
        /// Reads the data grid's rendered width, so the value depends on the function view having
        /// been laid out when the item grid loads; items without a function view keep their stored
        /// value.
        /// </summary>
        private void SaveMinimumCollapsedViewWidth(DependencyObject canvasBoardItemGrid, CanvasBoardItem item) {
            var functionView = canvasBoardItemGrid.FindChild<FunctionViewEx>();

            if (functionView != null) {

                //Get minimum width of utility view.  Add the shared padding across all tuning board views.
                item.CollapsedUtilityViewMinimumVisibleWidth = functionView.FunctionDataGrid.ActualWidth + FunctionViewEx.TuningBoardSplitPanelPadding * 2;
            }
        }

        /// <summary>
        /// Links the model item to its split panel view, which the mode check and the saved-state
        /// restore use later; an item without such a view keeps any earlier reference.
        /// </summary>
        private void SetSplitPanelViewReference(DependencyObject canvasBoardItemGrid, CanvasBoardItem item) {
            var splitPanelView = canvasBoardItemGrid.FindChild<ISplitPanelView>();

            if (splitPanelView!=null) {
                item.SplitPanelViewReference = splitPanelView;
            }
        }

        /// <summary>
        /// Restores the saved display state onto the view; nothing happens until both a view
        /// reference and a saved state exist.
        /// </summary>
        private void ApplySavedSplitPanelViewDisplayState(CanvasBoardItem item) {
            if (item.SplitPanelViewReference == null || item.SplitPanelViewDisplayState == null) {
                return;
            }

            ISplitPanelView splitPanelView = item.SplitPanelViewReference;
            SplitPanelViewDisplayState splitPanelViewDisplayState = item.SplitPanelViewDisplayState;

            //Apply the set display state so the utility element (column or tray) will stay expanded when it needs
            //to after the user has opened and closed this CanvasBoardItem.
            splitPanelView.DisplayState = splitPanelViewDisplayState;
        }

        /// <summary>
        /// Points the swap panel's graph button at the item's graph. A contour map takes precedence
        /// over a function chart; the chart case also installs the resize callback and tags the
        /// buttons for UI automation. Items without swap panel buttons are left alone.
        /// </summary>
        private void LoadGraphAndSwapCommands(DependencyObject canvasBoardItemGrid) {
            CanvasBoardItem canvasBoardItem = (canvasBoardItemGrid as FrameworkElement).DataContext as CanvasBoardItem ;
            var swapPanelButtonsControl = canvasBoardItemGrid.FindChild<SwapPanelButtonsControl>();

            if (swapPanelButtonsControl != null) {

                // Is this a contour graph?
                var contourMap = canvasBoardItemGrid.FindChild<Map>();
                if (contourMap != null) {

                    // Set the graph command to open the contour graph when clicked
                    swapPanelButtonsControl.GraphCommand = contourMap.ContourOpenCommand;
                } else {

                    // Okay so we are not a contour graph, so check if we have a chart
                    var chartControl = canvasBoardItemGrid.FindChild<FunctionViewEx>();
                    if (chartControl != null) {
                        chartControl.ContainerResizeCallback = () => {
                            // The callback can still fire after this board has unloaded; the
                            // IsLoaded check stops resizing for a board that is no longer shown.
                            if (this?.IsLoaded == true) {
                                AdjustSizeForSecondaryDisplayModeChange(canvasBoardItem);
                            }
                        };

                        // Set the graph command to open the chart when clicked
                        swapPanelButtonsControl.GraphCommand = chartControl.ChartOpenCommand;

                        // Add our automation tags to make it easier to track swap panels
                        string uiAutomationId = chartControl.GetValue(AutomationProperties.AutomationIdProperty) as string ?? "";
                        // Only an explicit automation id is extended, by appending the swap-panel
                        // suffix; an unset id stays unset.
                        if (uiAutomationId != "") {
                            swapPanelButtonsControl.SetValue(AutomationProperties.AutomationIdProperty, uiAutomationId + UiAutomationStrings.CanvasBoardSwapPanelButtons);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// A sender that is not a DependencyObject arrives as null and is ignored.
        /// </summary>
        private void UnloadGraphAndSwapCommands(DependencyObject canvasBoardItemGrid) {

            if (canvasBoardItemGrid != null) {

                // Is this a chart?
                var chartControl = canvasBoardItemGrid.FindChild<FunctionViewEx>();
                if (chartControl != null) {
                    chartControl.ContainerResizeCallback = null;
                }

                // Is this function sez panel for this canvas board item?  If so, clear the GraphCommand
                var swapPanelButtonsControl = canvasBoardItemGrid.FindChild<SwapPanelButtonsControl>();
                if (swapPanelButtonsControl != null) {
                    swapPanelButtonsControl.GraphCommand = null;
                }
            }
        }

        /// <summary>
        /// Gives the first Map found in the item's visual tree the owning board item's UID; items
        /// without a map are skipped.
        /// </summary>
        private void SetMapUID(string uid, DependencyObject objecttoSet) {
            Map m = objecttoSet.FindChild<Map>();

            if (m != null) {
                m.ParentUID = uid;
            }
        }

        /// <summary>
        /// When a drag enters item content that has its own drop region, this board's highlight
        /// effects are stopped, so the board highlight does not stay on while the inner region is
        /// the target.
        /// </summary>
        private void Content_PreviewDragEnter(object sender, DragEventArgs e) {
            DependencyObject content = sender as DependencyObject;
            if (content != null) {
                IPowerCalDropRegion dropBehavior = content.FindChild<IPowerCalDropRegion>();
                if (dropBehavior != null) {
                    _parameterTreeDropHelper.StopHighlightEffects();
                }
            }
        }

    }
}
