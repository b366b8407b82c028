/*
 * WPF control that lays out two content elements in a three-track template grid with a
 * GridSplitter between them, either side by side or stacked. Panel1 plays the data grid role and
 * Panel2 the utility view role, and ArePanelsSwapped remaps which row or column definitions each
 * role uses. Template parts are found in OnApplyTemplate, and the splitter's own parts only when
 * the splitter loads, so most operations null-check or defer work (such as a pending swap) until
 * those parts exist. The splitter position is a fraction of the control's size, converted into
 * star lengths. LeftContentSize mirrors that fraction after drags, and
 * GetSplitPanelState/SetSplitPanelState save and restore orientation, max sizes, position and
 * swap.
 */
using PowerCal.UI.Controls.Enums;
using Ixravo.UI.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PowerCal.UI.Controls.Boards
{
    public class SplitPanelControl : Control, INotifyPropertyChanged
    {
        #region -- Properties --

        #region -- Events --

        /// <summary>
        /// Bubbling routed event raised by children; the constructor subscribes
        /// SplitPanelControl_ChildPropertyChanged to it, and that handler marks the event handled
        /// so it stops at this control.
        /// </summary>
        public static readonly RoutedEvent ChildPropertyChangedEvent = EventManager.RegisterRoutedEvent("ChildPropertyChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitPanelControl));

        public event RoutedEventHandler ChildPropertyChanged
        {
            add { AddHandler(ChildPropertyChangedEvent, value); }
            remove { RemoveHandler(ChildPropertyChangedEvent, value); }
        }

        #endregion

        #region -- Dependency Properties --
        /// <summary>
        /// Fractional position (0 to 1) of the data grid panel. AffectsMeasure forces a layout pass
        /// on change, and the callback turns the value into star lengths. Drag completion writes it
        /// back from GetSplitterPosition.
        /// </summary>
        public static readonly DependencyProperty LeftContentSizeProperty = DependencyProperty.Register(nameof(LeftContentSize),
            typeof(double), typeof(SplitPanelControl), new FrameworkPropertyMetadata((double)0.0, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(OnLeftContentSizeChanged), null));

        /// <summary>
        /// Optional element shown first in the splitter's button stack; the callback moves it when
        /// it is reassigned after the splitter has loaded.
        /// </summary>
        public static readonly DependencyProperty SplitterButtonsProperty = DependencyProperty.Register(nameof(SplitterButtons),
            typeof(UIElement), typeof(SplitPanelControl), new UIPropertyMetadata(OnSplitterButtonsAssignment));

        /// <summary>
        /// Runs only when the value actually changes. NaN is stored but does not move the splitter
        /// here; any other double is applied through SetSplitterPosition.
        /// </summary>
        private static void OnLeftContentSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var eventOwner = d as SplitPanelControl;

            if (!(eventOwner is null) && e.NewValue is double)
            {
                double splitterValue = (double)e.NewValue;
                eventOwner.LeftContentSize = splitterValue;
                if(!double.IsNaN(splitterValue))
                    eventOwner.SetSplitterPosition(splitterValue);
            }
        }

        public UIElement SplitterButtons
        {
            get => (UIElement)GetValue(SplitterButtonsProperty);
            set => SetValue(SplitterButtonsProperty, value);
        }

        public double LeftContentSize
        {
            get => (double)GetValue(LeftContentSizeProperty);
            set => SetValue(LeftContentSizeProperty, value);
        }

        #endregion

        #region -- Private Attributes --

        /// <summary>
        /// Template parts found by name in OnApplyTemplate. They stay null until the template is
        /// applied, which is why layout code checks them or uses ControlGrid?.
        /// </summary>
        ColumnDefinition LeftColumnDef;
        ColumnDefinition MiddleColumnDef;
        ColumnDefinition RightColumnDef;
        RowDefinition TopRowDef;
        RowDefinition MiddleRowDef;
        RowDefinition BottomRowDef;
        Grid ControlGrid;
        GridSplitter GridSplitter;
        /// <summary>
        /// Parts inside the GridSplitter's own template, found only when the splitter raises
        /// Loaded.
        /// </summary>
        ColumnDefinition GridSplitterLeftSpacer;
        RowDefinition GridSplitterTopSpacer;
        StackPanel GridSplitterContent;
        /// <summary>
        /// Requested max sizes kept without padding, so SetDataGridPanelMaxSize can reapply them
        /// after an orientation change and GetSplitPanelState can save them.
        /// </summary>
        double DataGridPanelMaxWidth { get; set; }
        double DataGridPanelMaxHeight { get; set; }
        /// <summary>
        /// Set when a swap is requested while only one panel is present; GridSplitter_Loaded
        /// replays the swap.
        /// </summary>
        bool IsSplitPanelSwapPending;
        /// <summary>
        /// Splitter thickness and spacer size read from the template resources; SetSplitterPosition
        /// subtracts SplitterExtent as a fraction of the control's size.
        /// </summary>
        double SplitterExtent;
        double SplitterEndSpacerExtent;
        /// <summary>
        /// Non-public GridSplitter method looked up once by reflection and invoked from
        /// GridSplitter_DragDelta with the drag's horizontal and vertical change.
        /// </summary>
        readonly MethodInfo miMoveSplitter = typeof(GridSplitter).GetMethod("KeyboardMoveSplitter", BindingFlags.NonPublic | BindingFlags.Instance);

        #endregion

        #region -- Public Attributes --

        /// <summary>
        /// Added to the requested max size in SetDataGridPanelMaxSize before it is written to the
        /// row or column definition.
        /// </summary>
        public double DataGridPadding { get; set; } = +56.8;
        /// <summary>
        /// Also serves as the CanExecute predicate of SwapPanelsCommand and decides between the
        /// one-panel and two-panel layout.
        /// </summary>
        public bool BothPanelsAreActive => Panel1Content != null && Panel2Content != null;

        /// <summary>
        /// Changed only through SetOrientation, which rearranges the grid before assigning the new
        /// value.
        /// </summary>
        public SplitPanelOrientation Orientation
        {
            get => _Orientation;
            private set
            {
                _Orientation = value;
                RaisePropertyChanged(nameof(Orientation));
            }
        }

        private SplitPanelOrientation _Orientation = SplitPanelOrientation.Horizontal;
        public bool ForceMaxSizes { get; set; }
        private bool IsOrientationVertical => Orientation == SplitPanelOrientation.Vertical;
        public bool ArePanelsSwapped { get;  private set; }

        private ColumnDefinition DefaultDataGridColumnDef => LeftColumnDef;
        private ColumnDefinition DefaultUtilityViewColumnDef => RightColumnDef;
        private RowDefinition DefaultDataGridRowDef => TopRowDef;
        private RowDefinition DefaultUtilityViewRowDef => BottomRowDef;

        /// <summary>
        /// These map each role to the left/right column or top/bottom row, and exchange the mapping
        /// while ArePanelsSwapped is set.
        /// </summary>
        private ColumnDefinition DataGridColumnDef => !ArePanelsSwapped ? DefaultDataGridColumnDef : DefaultUtilityViewColumnDef;
        private ColumnDefinition UtilityViewColumnDef => !ArePanelsSwapped ? DefaultUtilityViewColumnDef : DefaultDataGridColumnDef;
        private RowDefinition DataGridRowDef => !ArePanelsSwapped ? DefaultDataGridRowDef : DefaultUtilityViewRowDef;
        private RowDefinition UtilityViewRowDef => !ArePanelsSwapped ? DefaultUtilityViewRowDef : DefaultDataGridRowDef;
        /// <summary>
        /// Picks the row definition when stacked vertically and the column definition when side by
        /// side, so extent code is written once for both orientations.
        /// </summary>
        private DefinitionBase DataGridPanelDefinition => IsOrientationVertical ? (DefinitionBase) DataGridRowDef : DataGridColumnDef;
        private DefinitionBase SplitterPanelDefinition => IsOrientationVertical ? (DefinitionBase)MiddleRowDef : MiddleColumnDef;
        private DefinitionBase UtilityViewPanelDefinition => IsOrientationVertical ? (DefinitionBase)UtilityViewRowDef : UtilityViewColumnDef;

        /// <summary>
        /// Example: in vertical orientation the default is Top; once swapped, the data grid reports
        /// Top.Opposite() and the utility view the opposite of that.
        /// </summary>
        public SplitPanelPosition DataGridViewPosition => !ArePanelsSwapped ? DefaultDataGridViewPosition : DefaultDataGridViewPosition.Opposite();
        public SplitPanelPosition UtilityViewPosition => DataGridViewPosition.Opposite();
        public SplitPanelPosition DefaultDataGridViewPosition => IsOrientationVertical ? SplitPanelPosition.Top : SplitPanelPosition.Left;
        public SplitPanelPosition DefaultUtilityViewPosition => DefaultDataGridViewPosition.Opposite();
        /// <summary>
        /// Whichever content element currently serves as the utility view: Panel2 normally, Panel1
        /// after a swap.
        /// </summary>
        public UIElement DefaultUtilityViewPanelContent => !ArePanelsSwapped ? Panel2Content : Panel1Content;

        private UIElement _Panel1Content;
        /// <summary>
        /// The setter stores the element before calling OnPanel1Assignment with the previous one,
        /// so the handler reads the new value from the property.
        /// </summary>
        public UIElement Panel1Content
        {
            get => _Panel1Content;
            set 
            {
                var oldValue = Panel1Content;
                _Panel1Content = value;
                OnPanel1Assignment(oldValue);
            }
        }

        private UIElement _Panel2Content;
        /// <summary>
        /// Same pattern as Panel1Content, handled by OnPanel2Assignment.
        /// </summary>
        public UIElement Panel2Content
        {
            get => _Panel2Content;
            set 
            {
                var oldValue = Panel2Content;
                _Panel2Content = value;
                OnPanel2Assignment(oldValue);
            }
        }

        public ICommand SwapPanelsCommand { get; private set; }
        public ICommand HorizontalOrientationCommand { get; private set; }
        public ICommand VerticalOrientationCommand { get; private set; }

        public Action OrientationChangedCallback { get; set; }

        #endregion

        #endregion

        #region -- Public Methods --

        /// <summary>
        /// Points the default style key at this type so the theme style and template defined for it
        /// are applied.
        /// </summary>
        static SplitPanelControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitPanelControl), new FrameworkPropertyMetadata(typeof(SplitPanelControl)));

        }

        public SplitPanelControl()
        {
            ChildPropertyChanged += SplitPanelControl_ChildPropertyChanged;
            Unloaded += SplitPanelControl_Unloaded;

            // Swapping is offered only while both panels are present. The orientation commands
            // have no predicate, but SetOrientation ignores them when only one panel is present.
            SwapPanelsCommand = new WindowsCommon.RelayCommand(_ => SwapPanelContents(), _ => BothPanelsAreActive);

            HorizontalOrientationCommand = new WindowsCommon.RelayCommand(_ => SetOrientation(SplitPanelOrientation.Horizontal));

            VerticalOrientationCommand = new WindowsCommon.RelayCommand(_ => SetOrientation(SplitPanelOrientation.Vertical));

            ForceMaxSizes = true;
        }

        /// <summary>
        /// Stores the dragged ratio in LeftContentSize, whose change callback converts it back into
        /// star lengths, normalizing the grid after the drag.
        /// </summary>
        private void GridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            LeftContentSize = GetSplitterPosition();
        }

        /// <summary>
        /// Only drags whose vertical change exceeds one unit are forwarded, with both deltas, to
        /// the GridSplitter's internal keyboard move routine.
        /// </summary>
        private void GridSplitter_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // NOTE: Disable vertical movement to prevent the splitter from being accidentally dragged off-center
            if (Math.Abs(e.VerticalChange) > 1.0)
            {
                miMoveSplitter.Invoke(sender, new object[] { e.HorizontalChange, e.VerticalChange });
            }
        }

        /// <summary>
        /// Takes the previous element out of the grid. A replacement keeps the current data grid
        /// position, including a swap, while a first assignment starts at the default position and
        /// may reapply a swap in AddContentToPanel.
        /// </summary>
        private void OnPanel1Assignment(UIElement oldValue)
        {
            var newPanel = Panel1Content;

            //if old instance exists, remove it from visual children
            if (oldValue != null) ControlGrid?.Children.Remove(oldValue);

            if (newPanel != null)
            {
                if (oldValue != null) InitalizePanelElement(DataGridViewPosition, newPanel);
                else InitalizePanelElement(DefaultDataGridViewPosition, newPanel);
                AddContentToPanel(newPanel, oldValue == null);
            }

            DetermineSplitterVisibility();

            // Notifies only when the panel went from absent to present or back, and only if Panel2
            // exists, since otherwise BothPanelsAreActive stayed false.
            if ((oldValue == null) != (newPanel == null))
            {
                if (Panel2Content != null) RaisePropertyChanged(nameof(BothPanelsAreActive));
            }
        }

        /// <summary>
        /// Mirrors OnPanel1Assignment for the utility view, except that clearing it collapses the
        /// layout back to a single unswapped panel.
        /// </summary>
        private void OnPanel2Assignment(UIElement oldValue)
        {
            var newPanel = Panel2Content;

            //if old instance exists, remove it from visual children
            if (oldValue != null) ControlGrid?.Children.Remove(oldValue);

            if (newPanel != null)
            {
                // A replacement lands at Left while swapped, otherwise at Right; a first
                // assignment always starts at Right.
                if (oldValue != null) InitalizePanelElement(ArePanelsSwapped ? SplitPanelPosition.Left : SplitPanelPosition.Right, newPanel);
                else InitalizePanelElement(SplitPanelPosition.Right, newPanel);
                AddContentToPanel(Panel2Content, oldValue == null); 
            }
            else
            {
                // Clearing the utility view moves the data grid to the first cell. A swap had
                // exchanged the max extents, so the data grid definition takes back the utility
                // one's max before that is reset to unbounded and the swap flag is cleared.
                Grid.SetRow(Panel1Content, 0);
                Grid.SetColumn(Panel1Content, 0);

                if (ArePanelsSwapped) DataGridPanelDefinition.SetMaxExtent(UtilityViewPanelDefinition.GetMaxExtent());
                UtilityViewPanelDefinition.SetMaxExtent(Double.PositiveInfinity); //Set to default value

                ArePanelsSwapped = false;
            }

            DetermineSplitterVisibility();

            if ((oldValue == null) != (newPanel == null))
            {
                RaisePropertyChanged(nameof(BothPanelsAreActive));//it's expected that one of the panel is always present while the other may or may not be, this event should only raise when one of the conditions changes
            }
        }

        /// <summary>
        /// The old element is removed from the splitter's stack and the new one inserted first.
        /// Before the splitter loads, GridSplitterContent is null, so GridSplitter_Loaded does the
        /// insert instead.
        /// </summary>
        private static void OnSplitterButtonsAssignment(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = d as SplitPanelControl;

            if (e.OldValue != null)
                owner.GridSplitterContent?.Children.Remove(e.OldValue as UIElement);

            if (e.NewValue is UIElement element)
                owner.GridSplitterContent?.Children.Insert(0, element);
        }

        /// <summary> Sets the initial row & column definition of the panel based on the default location. </summary>
        private void InitalizePanelElement(SplitPanelPosition position, UIElement panelContent)
        {
            // Sets the active axis index from the position and pins the other axis to 0, then
            // resets the splitter to 0.5 with both panels or 1.0 with one.
            if (IsOrientationVertical)
            {
                Grid.SetRow(panelContent, position.ToDisplayIndex());
                Grid.SetColumn(panelContent, 0);
            }
            else
            {
                Grid.SetColumn(panelContent, position.ToDisplayIndex());
                Grid.SetRow(panelContent, 0);
            }
            ResetSplitterPosition();
        }

        /// <summary>
        /// Adds the element only once the template is applied. On a first assignment while swapped,
        /// the flag is cleared and SwapPanelContents runs so the new panel joins the swapped
        /// layout. The swap sets the flag again, or marks itself pending if the other panel is
        /// still absent.
        /// </summary>
        private void AddContentToPanel(UIElement panel, bool canAdjustPanelLocation)
        {
            ControlGrid?.Children.Add(panel);

            // NOTE: Make sure they're not swapped. Execution through SwapPanelContents prevents double callbacks
            if ((ArePanelsSwapped && canAdjustPanelLocation))
            {
                ArePanelsSwapped = false;
                SwapPanelContents();
            }
        }

        /// <summary>
        /// Hidden rather than collapsed keeps the splitter's layout slot. The splitter is arranged
        /// for the current orientation only when it becomes visible.
        /// </summary>
        private void DetermineSplitterVisibility()
        {
            if (BothPanelsAreActive)
            {
                if (GridSplitter != null)
                    GridSplitter.Visibility = Visibility.Visible;
                SetSplitterOrientation();
            }
            else
            {
                if (GridSplitter != null)
                {
                    GridSplitter.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Example, side by side: Panel1 in column 0 and Panel2 in column 2 trade indices. The two
        /// role definitions then trade lengths and max lengths, so each panel keeps its size at its
        /// new location.
        /// </summary>
        public void SwapPanelContents()
        {
            // NOTE: This swap is not valid if only a single panel child is set
            if (!BothPanelsAreActive)
            {
                // Remembered so GridSplitter_Loaded can perform the swap later.
                IsSplitPanelSwapPending = true;
                return;
            }
            IsSplitPanelSwapPending = false;

            // NOTE: Set the row and column positions to the opposite of their current value
            var getIndex = IsOrientationVertical ? (Func<UIElement, int>)Grid.GetRow : Grid.GetColumn;
            var setIndex = IsOrientationVertical ? (Action<UIElement, int>)Grid.SetRow : Grid.SetColumn;

            int curRowOrColumn = getIndex(Panel1Content);
            int newRowOrColumn = getIndex(Panel2Content);

            setIndex(Panel1Content, newRowOrColumn);
            setIndex(Panel2Content, curRowOrColumn);

            // NOTE: Flip the GridLengths for the datagrid and utilityview panels
            GridLength newDataGridPanelGridLength = DataGridPanelDefinition.GetExtent();
            DataGridPanelDefinition.SetExtent(UtilityViewPanelDefinition.GetExtent());
            UtilityViewPanelDefinition.SetExtent(newDataGridPanelGridLength);
            // NOTE: Flip the max GridLengths for the datagrid and utilityview panels
            var newSplitterMaxExtent = DataGridPanelDefinition.GetMaxExtent();
            DataGridPanelDefinition.SetMaxExtent(UtilityViewPanelDefinition.GetMaxExtent());
            UtilityViewPanelDefinition.SetMaxExtent(newSplitterMaxExtent);

            // Flipped last, so the role properties above referred to the same two definitions
            // throughout the exchange.
            ArePanelsSwapped = !ArePanelsSwapped;
        }

        /// <summary>
        /// Fetches the named template parts. Content assigned before the template existed is
        /// removed from its previous parent grid and added to the new one.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            LeftColumnDef = (ColumnDefinition)Template.FindName("leftColumn", this);
            MiddleColumnDef = (ColumnDefinition)Template.FindName("middleColumn", this);
            RightColumnDef = (ColumnDefinition)Template.FindName("rightColumn", this);
            TopRowDef = (RowDefinition)Template.FindName("topRow", this);
            BottomRowDef = (RowDefinition)Template.FindName("bottomRow", this);
            MiddleRowDef = (RowDefinition)Template.FindName("middleRow", this);
            ControlGrid = (Grid)Template.FindName("controlGrid", this);
            GridSplitter = (GridSplitter)Template.FindName("gridSplitter", this);
            SplitterExtent = (double)Template.Resources["splitterExtent"];
            SplitterEndSpacerExtent = (double)Template.Resources["splitterEndSpacerExtent"];
            
            // Splitter wiring waits for the splitter's Loaded event, because its own template
            // parts are not reachable before then.
            GridSplitter.Loaded += GridSplitter_Loaded;


            if (Panel1Content != null)
            {
                RemoveFromParentGrid(Panel1Content as FrameworkElement);
                ControlGrid.Children.Add(Panel1Content);

            }
            
            if (Panel2Content != null)
            {
                RemoveFromParentGrid(Panel2Content as FrameworkElement);
                ControlGrid.Children.Add(Panel2Content);
            }

            DetermineSplitterVisibility();

        }

        /// <summary>
        /// Hooks drag handling, binds the template buttons to the commands and moves
        /// SplitterButtons into the splitter. It then applies any pending swap and the orientation
        /// layout, both of which needed these parts.
        /// </summary>
        private void GridSplitter_Loaded(object sender, RoutedEventArgs e)
        {
            var gridSplitterControl = sender as GridSplitter;
            if (gridSplitterControl is null)
                return;
            gridSplitterControl.DragCompleted += GridSplitter_DragCompleted;
            gridSplitterControl.DragDelta += GridSplitter_DragDelta;

            gridSplitterControl.Unloaded += GridSplitter_Unloaded;

            var swapButton = gridSplitterControl.Template.FindName("PART_swapButton", gridSplitterControl) as ButtonBase;
            var vOrientationButton = gridSplitterControl.Template.FindName("verticalOrientationButton", gridSplitterControl) as ButtonBase;
            var hOrientationButton = gridSplitterControl.Template.FindName("horizontalOrientationButton", gridSplitterControl) as ButtonBase;

            GridSplitterContent = (StackPanel)gridSplitterControl.Template.FindName("gridSplitterContent", gridSplitterControl);
            GridSplitterLeftSpacer = (ColumnDefinition)gridSplitterControl.Template.FindName("gridSplitterLeftSpacer", gridSplitterControl);
            GridSplitterTopSpacer = (RowDefinition)gridSplitterControl.Template.FindName("gridSplitterTopSpacer", gridSplitterControl);

            if (swapButton != null)
            {
                swapButton.Command = SwapPanelsCommand;
                vOrientationButton.Command = VerticalOrientationCommand;
                hOrientationButton.Command = HorizontalOrientationCommand;
            }

            // NOTE: Move the buttons to the grid splitter
            if (GridSplitterContent != null && SplitterButtons != null)
            {
                // SplitterButtons may already sit in another StackPanel; it is detached first
                // because an element can have only one logical parent.
                var parent = ((FrameworkElement)SplitterButtons).Parent as StackPanel;
                parent?.Children.Remove(SplitterButtons);
                GridSplitterContent.Children.Insert(0, SplitterButtons);
            }

            if (IsSplitPanelSwapPending)
                SwapPanelContents();
            SetSplitterOrientation();
        }

        /// <summary>
        /// Detaches the same handlers, so a later Loaded does not subscribe them twice.
        /// </summary>
        private void GridSplitter_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is GridSplitter gridSplitterControl)) return;

            gridSplitterControl.DragCompleted -= GridSplitter_DragCompleted;
            gridSplitterControl.DragDelta -= GridSplitter_DragDelta;

            gridSplitterControl.Unloaded -= GridSplitter_Unloaded;
        }

        /// <summary>
        /// NaN resets to the default ratio. Example with both panels, ActualWidth 1000 and a
        /// SplitterExtent of 10: the splitter's share is 0.01, so position 0.3 gives star lengths
        /// 0.3 and max(1 − 0.3 − 0.01, 0) = 0.69. With one panel the share is 0, so position 1.0
        /// gives 1 and 0. Before layout the size is 0 and the share is taken as 0.
        /// </summary>
        public void SetSplitterPosition(double relativeSplitterPosition)
        {
            if (Double.IsNaN(relativeSplitterPosition))
            {
                ResetSplitterPosition();
                return;
            }

            //NOTE: If one of the widths/heights are not set, assume splitter is not showing
            double splitterExtent = BothPanelsAreActive ? SplitterExtent : 0.0;
            double totalDimension = IsOrientationVertical ? ActualHeight : ActualWidth;
            double splitterRelativeSize = totalDimension != 0 ? (splitterExtent / totalDimension) : 0.0;

            double leftContentRelativeSize = Math.Abs(relativeSplitterPosition);
            double rightContentRelativeSize = Math.Max(1.0 - relativeSplitterPosition - splitterRelativeSize, 0);

            DataGridPanelDefinition?.SetExtent(new GridLength(leftContentRelativeSize, GridUnitType.Star));
            UtilityViewPanelDefinition?.SetExtent(new GridLength((rightContentRelativeSize), GridUnitType.Star));

        }

        public void ResetSplitterPosition()
        {
            if (BothPanelsAreActive)
            {
                SetSplitterPosition(0.5);
            }
            else
            {
                SetSplitterPosition(1.0);
            }
        }

        /// <summary>
        /// Inverse of SetSplitterPosition: the data grid definition's rendered size divided by the
        /// control's size along the active axis. Example: 300 of 1000 gives 0.3; if either value is
        /// 0 it falls back to 1.0.
        /// </summary>
        public double GetSplitterPosition()
        {
            double splitterPosition = 1.0;

            var currentLeftWidth = DataGridPanelDefinition?.GetActualExtent() ?? 0.0;
            double totalDimension = IsOrientationVertical ? ActualHeight : ActualWidth;
            if ((currentLeftWidth != 0) && (totalDimension != 0) && totalDimension != 0)
                splitterPosition = Math.Abs(currentLeftWidth / totalDimension);

            return splitterPosition;
        }

        /// <summary> Gets the child content element at the specified location. </summary>
        /// <remarks> May return null. </remarks>
        public UIElement GetChild(SplitPanelPosition position)
        {
            // Side positions search row 0 using the display index as a column; other positions
            // search column 0 using it as a row. A negative index or an empty cell yields null.
            UIElement element = null;
            var currRowOrColumn = position.ToDisplayIndex();

            bool IsLeftOrRight = position == SplitPanelPosition.Left || (position == SplitPanelPosition.Right);
            if (currRowOrColumn >= 0)
            {
                element = IsLeftOrRight ? GetChildElement(0, currRowOrColumn) : GetChildElement(currRowOrColumn, 0);
            }

            return element;
        }

        #endregion

        #region -- Private Methods --

        /// <summary>
        /// Notification for the plain CLR properties such as Orientation and BothPanelsAreActive,
        /// which sit outside the dependency property system.
        /// </summary>
        protected void RaisePropertyChanged(string property) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));

        /// <summary>
        /// When a child reports a change with both panels present, the splitter is shown and the
        /// right column reset to one star. Marking the event handled stops it bubbling past this
        /// control.
        /// </summary>
        private void SplitPanelControl_ChildPropertyChanged(object sender, RoutedEventArgs e)
        {
            if (BothPanelsAreActive)
            {
                GridSplitter.Visibility = Visibility.Visible;
                RightColumnDef.SetExtent(new GridLength(1.0, GridUnitType.Star));
            }

            e.Handled = true;
            RaisePropertyChanged(nameof(BothPanelsAreActive));
        }

        /// <summary>
        /// First grid child whose attached Row and Column both match; null before the template is
        /// applied.
        /// </summary>
        private UIElement GetChildElement(int row, int column) =>
        ControlGrid?.Children.Cast<UIElement>().FirstOrDefault(c => Grid.GetRow(c) == row && Grid.GetColumn(c) == column);

        /// <summary>
        /// Disposes the children found at Left and Right when they implement IDisposable, tying
        /// their lifetime to this control's unloading.
        /// </summary>
        private void SplitPanelControl_Unloaded(object sender, RoutedEventArgs e)
        {
            var disposable = GetChild(SplitPanelPosition.Left);

            if (disposable is IDisposable toDispose)
                toDispose.Dispose();

            disposable = GetChild(SplitPanelPosition.Right);

            if (disposable is IDisposable toDispose1)
                toDispose1.Dispose();
        }

        /// <summary>
        /// Side by side, the cap applies to the data grid row's height; stacked, to its column's
        /// width, each plus DataGridPadding. Example: height 400 gives MaxHeight 456.8. The other
        /// dimension and both utility definitions become unbounded.
        /// </summary>
        public void SetDataGridPanelMaxSize(double width, double height)
        {
            DataGridPanelMaxWidth = width;
            DataGridPanelMaxHeight = height;

            if (Orientation == SplitPanelOrientation.Horizontal)
            {
                DataGridRowDef.MaxHeight = DataGridPanelMaxHeight + DataGridPadding;
                DataGridColumnDef.MaxWidth = Double.PositiveInfinity;
            }
            else // NOTE: This is a vertical orientation
            {
                DataGridColumnDef.MaxWidth = DataGridPanelMaxWidth + DataGridPadding;
                DataGridRowDef.MaxHeight = Double.PositiveInfinity;
            }
            UtilityViewColumnDef.MaxWidth = Double.PositiveInfinity;
            UtilityViewRowDef.MaxHeight = Double.PositiveInfinity;
        }

        /// <summary>
        /// Ignored with fewer than two panels or when the orientation is unchanged. One-pixel
        /// tracks hide the unused axis. The utility content moves to row 2, column 0 for Horizontal
        /// and to row 0, column 2 for Vertical, while the data grid stays in the first cell.
        /// </summary>
        public void SetOrientation(SplitPanelOrientation value)
        {
            GridLength hiddenGridLength() => new GridLength(1.0);
            GridLength activeGridLength() => new GridLength(1.0, GridUnitType.Star);

            if (!BothPanelsAreActive || value == Orientation)
                return;
            TopRowDef.Height = activeGridLength();
            LeftColumnDef.Width = activeGridLength();

            if (value == SplitPanelOrientation.Horizontal)
            {
                MiddleColumnDef.Width = hiddenGridLength();
                RightColumnDef.Width = hiddenGridLength();

                MiddleRowDef.Height = GridLength.Auto;
                BottomRowDef.Height = activeGridLength();

                Grid.SetColumn(DefaultUtilityViewPanelContent, 0);
                Grid.SetRow(DefaultUtilityViewPanelContent, 2);
            }
            else
            {
                MiddleColumnDef.Width = GridLength.Auto;
                RightColumnDef.Width = activeGridLength();

                MiddleRowDef.Height = hiddenGridLength();
                BottomRowDef.Height = hiddenGridLength();

                Grid.SetColumn(DefaultUtilityViewPanelContent, 2);
                Grid.SetRow(DefaultUtilityViewPanelContent, 0);

            }

            Orientation = value;//NOTE:OnChange assign this at top level so it is used throughout

            SetDataGridPanelMaxSize(DataGridPanelMaxWidth, DataGridPanelMaxHeight);//NOTE:OrientationIsSet
            //NOTE: Orientation can change even if in Single View(when one or none of the panels are active), while this does not have any visual impact
            //      if splitter is already collapsed, but can cause the splitter to become visible if the active panel is UtilityView and since that panel
            //      receives an Extent value of 1 in setOrientation, this results in rendering in a broken splitter
            //NOTE:When the orientation changes due to opening a DataGrid, the GridSplitter is not present to have its visibility determined, this would normally
            //     happen as part of DataGridPanel loaded action, however DataGridPanel is loaded before it is assigned to this panel, resulting in the 
            //     GridSplitter being absent at that time, the first time this callback execution goes without a problem because GridSplitter does have a value
            //     in its parent
            DetermineSplitterVisibility();//NOTE:OrientationIsSet

            // Invoked last, so listeners see the final orientation, sizes and splitter visibility.
            OrientationChangedCallback?.Invoke();
        }

        /// <summary>
        /// Horizontal puts the splitter in column 1 with width SplitterExtent and free height, with
        /// buttons stacked vertically. Vertical puts it in row 1 with height SplitterExtent, with
        /// buttons in a row. Each spacer gets one star only on the stretched axis.
        /// </summary>
        private void SetSplitterOrientation()
        {
            // NOTE: The template isn't loaded and they'll be set when it is
            if (GridSplitter == null || GridSplitterTopSpacer == null || GridSplitterLeftSpacer == null)
                return;

            bool isHorizontal = Orientation == SplitPanelOrientation.Horizontal;
            GridSplitterTopSpacer.Height = new GridLength((isHorizontal) ? 1 : 0, GridUnitType.Star);
            GridSplitterLeftSpacer.Width = new GridLength((!isHorizontal) ? 1 : 0, GridUnitType.Star);
            GridSplitterContent.Orientation = (isHorizontal) ? System.Windows.Controls.Orientation.Vertical : System.Windows.Controls.Orientation.Horizontal;

            GridSplitter.Height = (isHorizontal) ? Double.NaN : SplitterExtent;
            GridSplitter.Width = (!isHorizontal) ? Double.NaN : SplitterExtent;
            GridSplitter.VerticalAlignment = (isHorizontal) ? VerticalAlignment.Stretch : VerticalAlignment.Center;
            GridSplitter.HorizontalAlignment = (isHorizontal) ? HorizontalAlignment.Center : HorizontalAlignment.Stretch;
            Grid.SetColumn(GridSplitter, (isHorizontal) ? 1 : 0);
            Grid.SetRow(GridSplitter, (isHorizontal) ? 0 : 1);
        }

        /// <summary>
        /// Clears every child of the element's parent grid, not just this element, so the element
        /// can then be added to this control's grid.
        /// </summary>
        private void RemoveFromParentGrid(FrameworkElement element)
        {
            if (element != null)
            {
                var grid = (Grid)element.Parent;
                if (grid != null)
                {
                    grid.Children.Clear();
                }
            }
        }

        /// <summary>
        /// Snapshot consumed by SetSplitPanelState; the position is measured from rendered sizes,
        /// so it reflects the last layout pass.
        /// </summary>
        public Ixravo.PowerCal.UI.SerializeHelp.SplitPanelState GetSplitPanelState()
        {
            return new Ixravo.PowerCal.UI.SerializeHelp.SplitPanelState()
            {
                ArePanelsSwapped = ArePanelsSwapped,
                DataGridPanelMaxHeight = DataGridPanelMaxHeight,
                DataGridPanelMaxWidth = DataGridPanelMaxWidth,
                Orientation = Orientation,
                SplitterPosition = GetSplitterPosition()
            };
        }

        /// <summary>
        /// SetOrientation reapplies the stored max sizes for the new orientation but does nothing
        /// with a single panel, so a saved orientation takes effect only while both panels exist.
        /// The swap runs only when the current flag differs from the saved one.
        /// </summary>
        public void SetSplitPanelState(Ixravo.PowerCal.UI.SerializeHelp.SplitPanelState value)
        {
            //NOTE:The order of execution here is tested
            SetDataGridPanelMaxSize(value.DataGridPanelMaxWidth, value.DataGridPanelMaxHeight);//NOTE:SplitState
            SetOrientation(value.Orientation);//NOTE:SplitState
            SetSplitterPosition(value.SplitterPosition);//NOTE:SplitState
            if (ArePanelsSwapped != value.ArePanelsSwapped) SwapPanelContents();//NOTE:SplitState
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
