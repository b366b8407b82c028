/*
 * Keeps two selection collections in step: the view's own SelectedItems and the SelectedItems of
 * the ScalarViewModel set as data context, copying each change across while a shared flag stops
 * the copy from echoing back. It feeds the list box a list made of the tune items followed by one
 * header per distinct group, and rebuilds that list whenever the view model's TuneItems change. On
 * Loaded it swaps in a wrap panel whose first measure pass calls SizeToFitColumns. That method
 * sets ItemDimensions and resizes the hosting board item, and ItemDimensions then drives the
 * wrap-or-stack choice on resize and the horizontal wheel step. The rest handles focus after
 * Ctrl-click deselection, growing the board from the expand polygon, command routing to the view
 * model, and blocking disallowed characters.
 */
using PowerCal.UI.Controls.Maps.Extensions;
using PowerCal.UI.Controls.Scalars.CustomControls;
using PowerCal.UI.Controls.Scalars.DataTemplates;
using Calibrations.CalibrationItems;
using Calibrations.Interfaces;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Scalars;
using Ixravo.PowerCal.ViewModels.TuneItemDataModels;
using Ixravo.UI.Utils;
using Ixravo.UI.Utils.DragDrop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Control = System.Windows.Controls.Control;
using PowerCal.UI.Controls.Boards;
using ScalarViewModel = Ixravo.PowerCal.ViewModels.Scalars.ScalarViewModel;
using System.Windows.Media;
using PowerCal.Model;

namespace PowerCal.UI.Controls.Scalars.Views
{
    /// <summary>
    /// Interaction logic for ScalarView.xaml
    /// </summary>
    public partial class ScalarView : UserControl, IPowerCalDropRegion, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised for GroupPrefixedTuneItems and ItemDimensions so that bindings against the view
        /// itself re-read those properties.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string prop) 
        { 
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop)); 
        }

        /// <summary>
        /// True while one sync handler is writing into the other collection; the other handler sees
        /// it and returns, so a change is not copied back to where it came from and re-raised in a
        /// loop.
        /// </summary>
        bool EchoGuard = false;
        /// <summary>
        /// Zero until SizeToFitColumns runs, so before then UserControl_SizeChanged compares the
        /// new width with 0 × 1.5 and picks the wrap layout for any width.
        /// </summary>
        private Size _ItemDimensions;

        /// <summary>
        /// Hides the inherited DataContext with a typed view; it is null whenever the data context
        /// is not a ScalarViewModel, which is why the handlers below test for null.
        /// </summary>
        public ScalarViewModel DataContext => base.DataContext as ScalarViewModel;


        public ScalarView()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(ScalarView_Loaded);

            this.DataContextChanged += ScalarView_DataContextChanged;
            // The local collection lives as long as the view, so it is subscribed once here, while
            // the view model subscriptions follow each data context change.
            this.SelectedItems.CollectionChanged += MYSelectedItems_CollectionChanged;
        }

        /// <summary>
        /// The drop region never accepts anything, and AddItem hands back an already completed task
        /// holding null.
        /// </summary>
        public bool AcceptsItem(object pItem)
        {
            return false;
        }

        public Task<FrameworkElement> AddItem(object pItem)
        {
            return Task.FromResult<FrameworkElement>(null);
        }

        /// <summary>
        /// Detaches from the previous view model before attaching to the new one, so a replaced
        /// view model no longer drives this view's list or selection.
        /// </summary>
        private void ScalarView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ScalarViewModel lOldVM = e.OldValue as ScalarViewModel;

            if (lOldVM != null)
            {
                lOldVM.TuneItems.CollectionChanged -= TuneItems_CollectionChanged;
                lOldVM.SelectedItems.CollectionChanged -= VMSelectedItems_CollectionChanged;
            }

            ScalarViewModel lNewVM = e.NewValue as ScalarViewModel;

            if (lNewVM != null)
            {
                lNewVM.TuneItems.CollectionChanged += TuneItems_CollectionChanged;
                lNewVM.SelectedItems.CollectionChanged += VMSelectedItems_CollectionChanged;
            }
        }



        /// <summary>
        /// Pushes changes in the view's selection into the view model's selection. Only Reset, Add
        /// and Remove are copied; Replace and Move leave the view model untouched.
        /// </summary>
        private void MYSelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (EchoGuard) return;
            // With no ScalarViewModel there is nowhere to copy to, so the local change stays
            // local.
            if (DataContext == null) return;

            var vmSelectedItems = DataContext.SelectedItems;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    EchoGuard = true;
                    vmSelectedItems.Clear();
                    EchoGuard = false;

                    break;
                case NotifyCollectionChangedAction.Add:
                    EchoGuard = true;
                    foreach (var item in e.NewItems)
                    {
                        // Group headers are selectable rows in the list but are not tune items, so
                        // they are never handed to the view model.
                        if (item is not PowerCal.UI.Controls.Scalars.DataTemplates.ScalarGroupHeaderViewModel)
                            vmSelectedItems.Add(item as BaseScalarTuneItemViewModel);
                    }
                    EchoGuard = false;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    EchoGuard = true;
                    foreach (var item in e.OldItems)
                    {
                        if (item is not PowerCal.UI.Controls.Scalars.DataTemplates.ScalarGroupHeaderViewModel)
                            vmSelectedItems.Remove(item as BaseScalarTuneItemViewModel);
                    }
                    EchoGuard = false;
                    break;
            }
        }

        /// <summary>
        /// Mirrors view model selection changes into the view's collection, adding and removing the
        /// same objects unchanged.
        /// </summary>
        private void VMSelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (EchoGuard) return;

            var selectedItems = this.SelectedItems;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    EchoGuard = true;
                    selectedItems.Clear();
                    EchoGuard = false;
                    break;
                case NotifyCollectionChangedAction.Add:
                    EchoGuard = true;
                    foreach (var item in e.NewItems)
                    {
                        selectedItems.Add(item);
                    }
                    EchoGuard = false;
                    break;
                case NotifyCollectionChangedAction.Remove:
                    EchoGuard = true;
                    foreach (var item in e.OldItems)
                    {
                        selectedItems.Remove(item);
                    }
                    EchoGuard = false;
                    break;
            }
        }

        /// <summary>
        /// The list is computed in the getter, so raising the property change is what makes the
        /// list box fetch a freshly built list.
        /// </summary>
        private void TuneItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(GroupPrefixedTuneItems));
        }

        /// <summary>
        /// Each get builds a new list with all tune items first, then one new header per distinct
        /// group string. For example, items A(g1), B(g2), C(g1) give [A, B, C, header g1, header
        /// g2].
        /// </summary>
        public List<object> GroupPrefixedTuneItems
        {
            get
            {
                var scalarViewModel = DataContext;
                // An empty list rather than null keeps the binding showing no rows.
                if (scalarViewModel == null) return new List<object>();

                // Calculate the list of unique groups
                var allGroups = scalarViewModel.TuneItems.Select(ti => ((IScalarItem)ti.TunableCalItem).Group).Distinct();

                // Concat groups headers to the items itself
                var outcome = scalarViewModel.TuneItems.Cast<object>().Concat(allGroups.Select(gp => new ScalarGroupHeaderViewModel(gp))).ToList();

                return outcome;
            }
        }

        /// <summary>
        /// Width and height of one item, computed by SizeToFitColumns; the width sets the wrap
        /// threshold and the wheel scroll step.
        /// </summary>
        public Size ItemDimensions
        {
            get { return _ItemDimensions; }
            set
            {
                _ItemDimensions = value;
                OnPropertyChanged("ItemDimensions");
            }
        }

        /// <summary>
        /// The ?? in Loaded and SizeChanged keeps only the first panel template seen, the one from
        /// the XAML, so it can be restored after the wrap panel has replaced it.
        /// </summary>
        ItemsPanelTemplate OriginalPanelTemplate;
        bool IsWrappedLayout = false;

        //******************** Resize Stuff *******************//
        private void ScalarView_Loaded(object sender, RoutedEventArgs e)
        {
            // The first panel template captured here must be the list box's own, before the next
            // line replaces it with the wrap panel.
            OriginalPanelTemplate = OriginalPanelTemplate ?? ScalarsListBox.ItemsPanel;
            ScalarsListBox.ItemsPanel = this.Resources["wrapPanelTemplate"] as ItemsPanelTemplate;

            // If the wrap panel is not yet in the visual tree, no callback is set and
            // SizeToFitColumns does not run for this load.
            var wrapPanel = ScalarsListBox.GetVisualChild<MeasureNotifyingWrapPanel>();
            if (wrapPanel != null)
                wrapPanel.OnMeasureCallback = new Action(() => SizeToFitColumns(wrapPanel));
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            OriginalPanelTemplate = OriginalPanelTemplate ?? ScalarsListBox.ItemsPanel;
            if (!this.IsLoaded)
                return;

            // Below one and a half item widths the original panel is used, otherwise the wrap
            // panel. For example, with an item width of 200, widths under 300 stack and 300 or
            // more wrap.
            if (e.NewSize.Width < ItemDimensions.Width * 1.5)
            {
                ScalarsListBox.ItemsPanel = OriginalPanelTemplate;
                IsWrappedLayout = false;
            }
            else
            {
                IsWrappedLayout = true;
                ScalarsListBox.ItemsPanel = this.Resources["wrapPanelTemplate"] as ItemsPanelTemplate;
            }
        }

        private void ScrollViewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var resultScrollView = sender as ScrollViewer;
            // Only in the wrap layout does the wheel scroll sideways. Each event moves a third of
            // an item width whatever the delta's size, for example 200 × 0.333 = 66.6 units. A
            // positive delta moves left. Marking the event handled stops the vertical scroll; in
            // the stacked layout the event passes through.
            if (IsWrappedLayout)
            {
                if (e.Delta > 0)
                {
                    resultScrollView.ScrollToHorizontalOffset(resultScrollView.HorizontalOffset - ItemDimensions.Width * 0.333);
                }
                else
                {
                    resultScrollView.ScrollToHorizontalOffset(resultScrollView.HorizontalOffset + ItemDimensions.Width * 0.333);
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// The default name width is 200 when nothing sets the property.
        /// </summary>
        public static readonly DependencyProperty MaxNameWidthProperty =
            DependencyProperty.Register("MaxNameWidth", typeof(double), typeof(ScalarView), new PropertyMetadata(200.00));

        public double MaxNameWidth
        {
            get => (double)GetValue(MaxNameWidthProperty);
            set => SetValue(MaxNameWidthProperty, value);
        }

        /// <summary>
        /// This prevents the contentPresenter from shrinking to the width of the list box item
        /// This is what would normally happen because the list box would try to contain its child elements
        /// which would normally have happened becase the widths of the child elements would be set to 25 for instance
        /// which is not sutable for mutli line text.
        /// I know it looks odd giving a border 1% but this is the only there of coercing the border into
        /// being as wide as its parent while also notifiying its parents which causes the content presentor to
        /// be resized
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ((sender as FrameworkElement).Parent as FrameworkElement).InvalidateMeasure();
        }


        /// <summary>
        /// Set whenever an editing control gets focus, so ListBox_SelectionChanged can return focus
        /// to that row after a Ctrl-click changes the selection.
        /// </summary>
        ListBoxItem PreviouslyFocusedListBoxItem { get; set; }

        /// <summary>
        /// The view's selection collection, kept in step with the view model's by the two
        /// CollectionChanged handlers.
        /// </summary>
        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            Control textBoxEtcetera = sender as Control;
            PreviouslyFocusedListBoxItem = VisualTreeSearch.FindParent<ListBoxItem>(textBoxEtcetera);
        }

        /// <summary>
        /// When the user is selecting multiple rows and they ctrl-click a row in the middle of the selected set
        /// then focus jumps to a different last selected item. To avoid this we track the previously focuced item
        /// with the GotFocus method.
        /// 
        /// Additionally when the user removes an item form the selected set its not always the first element in the removed
        /// list to this must be taken into account.(not entirely sure how this happens but it does)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            // Acts only when something was deselected, the left Ctrl key is held and at least one
            // item is still selected.
            if (e.RemovedItems.Count > 0
              && Keyboard.IsKeyDown(Key.LeftCtrl)
              && listBox.SelectedItems.Count > 0)
            {
                // If the row last edited is still selected, focus goes back to the first Control
                // found inside it.
                if (PreviouslyFocusedListBoxItem != null && listBox.SelectedItems.IndexOf(PreviouslyFocusedListBoxItem.Content) != -1)
                {
                    VisualTreeSearch.FindChild<Control>(PreviouslyFocusedListBoxItem).Focus();
                }
                else
                {
                    //We are about to lose focus on the item being edited.
                    //It turns out we lose focus in a different spot than the
                    //user would expect so we need to identify a new place in
                    //the list to place the user. We categorize this as the closest
                    //selected item to the removed item.
                    object deselectedItem = e.RemovedItems[0];
                    // Only the first removed item is used as the reference point for finding the
                    // closest remaining selection.
                    int removedItemIndex = listBox.Items.IndexOf(deselectedItem);
                    int indexOfClosestSelectedItem = FindNextSelectedIndex(removedItemIndex, listBox);
                    object closestSelectedItem = listBox.Items[indexOfClosestSelectedItem];
                    ListBoxItem closestSelectedListBoxItem = listBox.ItemContainerGenerator.ContainerFromItem(closestSelectedItem) as ListBoxItem;
                    Control controlBeingEdited = VisualTreeSearch.FindChild<Control>(closestSelectedListBoxItem);
                    controlBeingEdited.Focus();
                }
            }
        }

        /// <summary>
        /// Searches upward from the row above the removed one, then downward. Because --index
        /// changes index, the downward search starts at the removed row itself. For example, with
        /// removed index 5 it checks 4 and up, then 5 and down; with index 0 it checks only
        /// downward from 1. Returns -1 when neither search finds a selected item.
        /// </summary>
        private int FindNextSelectedIndex(int index, ListBox lb)
        {
            int nextSelectedItem = -1;

            if (index - 1 >= 0)
            {
                nextSelectedItem = TraverseUp(--index, lb);
            }

            if (nextSelectedItem == -1 && index + 1 <= lb.Items.Count)
            {
                nextSelectedItem = TraverseDown(++index, lb);
            }

            return nextSelectedItem;
        }

        /// <summary>
        /// Walks toward index 0 and returns the position of the first selected item met.
        /// </summary>
        private int TraverseUp(int index, ListBox lb)
        {
            for (int i = index; i >= 0; i--)
            {
                object item = lb.Items[i];
                if (lb.SelectedItems.IndexOf(item) != -1)
                {
                    return lb.Items.IndexOf(item);
                }
            }
            return -1;
        }

        /// <summary>
        /// Walks toward the end of the list and returns the position of the first selected item
        /// met.
        /// </summary>
        private int TraverseDown(int index, ListBox lb)
        {
            for (int i = index; i <= lb.Items.Count; i++)
            {
                object item = lb.Items[i];
                if (lb.SelectedItems.IndexOf(item) != -1)
                {
                    return lb.Items.IndexOf(item);
                }
            }
            return -1;
        }

        private void Polygon_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handled is set first so the click on the expand polygon does not also reach the list
            // beneath it.
            e.Handled = true;
            ContentPresenter lPoly = (sender as FrameworkElement).FindParent<ContentPresenter>();
            var location = lPoly.TranslatePoint(new Point(), this);

            FrameworkElement boardContainer = FindGrowableAncestor();
            if (boardContainer == null)
                return;

            // The height the container has beyond this view, for example a title area, added back
            // so the new board height includes it.
            var offset = boardContainer.ActualHeight - ActualHeight;
            (boardContainer.DataContext as CanvasBoardItem).Height = location.Y + lPoly.ActualHeight + offset + 27;
            // When less than 40 units of width remain beside the presenter, the board widens to
            // two columns. For example, a 150-wide presenter gives 2 × (150 + 10) + 7 = 327.
            if (ActualWidth - lPoly.ActualWidth < 40)
                (boardContainer.DataContext as CanvasBoardItem).Width = 2 * (lPoly.ActualWidth + 10) + 7;
        }

        /// <summary>
        /// Null when nothing is selected or the selected item is not a BaseScalarTuneItemViewModel.
        /// </summary>
        public BaseScalarTuneItemViewModel SelectedItem => ScalarsListBox.SelectedItem as BaseScalarTuneItemViewModel;


        /// <summary>
        /// Measures the realised containers. The first column takes up to maxVerticalItems items,
        /// and their summed heights become the page height. Later columns add items until one would
        /// pass the page height, and sizing stops after maxColumns columns. For example, 5 items
        /// each 30 high and 200 wide close the first column at the last item: page height 150,
        /// width 200 + 25 = 225, ItemDimensions (200, 30).
        /// </summary>
        void SizeToFitColumns(System.Windows.Controls.WrapPanel wrapPanel, int maxVerticalItems = 10, int maxColumns = 3)
        {
            //Remove measure listener 
            (wrapPanel as PowerCal.UI.Controls.Scalars.CustomControls.MeasureNotifyingWrapPanel).OnMeasureCallback = null;

            var pageHeight = 0d;
            var currentHeight = 0d;
            var currentMaxWidth = 0d;
            var maxItemHeight = 0d;
            int currrentColumn = 0;
            double totalWidth = 0;
            var totalHeight = 0d;
            List<double> widths = new List<double>();
            for (int i = 0; i < GroupPrefixedTuneItems.Count; i++)
            {
                ListBoxItem childSizeTargetLBI = this.ScalarsListBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                double itemHeight;
                if (currrentColumn == 0) //We're in the first column so the previous elelements dont have valid sizes yet
                {
                    if (i < maxVerticalItems) //We're sizing a max of maxVerticalItems vertical items
                    {
                        itemHeight = childSizeTargetLBI.DesiredSize.Height + childSizeTargetLBI.Padding.Top + childSizeTargetLBI.Padding.Bottom;
                        currentHeight += itemHeight;
                        maxItemHeight += itemHeight;
                    }
                    // The first column closes on the item after the first ten, or on the last item
                    // if there are fewer. totalHeight takes the first column's width here, and the
                    // summed height becomes an average over min(10, count) items.
                    if (i >= maxVerticalItems || i == GroupPrefixedTuneItems.Count - 1)//update everythin
                    {
                        pageHeight = currentHeight;
                        currentHeight = 0;
                        widths.Add(currentMaxWidth);
                        totalWidth += currentMaxWidth;
                        currentMaxWidth = 0;
                        currrentColumn += 1;
                        totalHeight = totalWidth;
                        maxItemHeight /= Math.Min(maxVerticalItems, GroupPrefixedTuneItems.Count);
                        continue;
                    }
                }

                double temp = childSizeTargetLBI.DesiredSize.Width;
                if (temp > currentMaxWidth)
                {
                    currentMaxWidth = temp;
                }
                itemHeight = childSizeTargetLBI.DesiredSize.Height + childSizeTargetLBI.Padding.Top + childSizeTargetLBI.Padding.Bottom;
                // An item that would push the column past the page height closes that column and
                // adds its widest item to totalWidth.
                if (pageHeight > 0 && currentHeight + itemHeight > pageHeight)
                {
                    //if its greater it should be max width reached so update info
                    totalWidth += currentMaxWidth;
                    widths.Add(currentMaxWidth);
                    currentMaxWidth = 0;
                    currrentColumn += 1;
                    currentHeight = 0;
                    if (currrentColumn >= maxColumns)
                        break;
                    continue;
                }
                if (currrentColumn != 0)
                    currentHeight += itemHeight;
            }

            //Size to fit properly
            if (currrentColumn == 1 && currentHeight == 0)
                totalWidth += 25;
            else
                totalWidth -= 1;

            // Width here is the first column's width and height is the average item height, which
            // UserControl_SizeChanged and the wheel scrolling then use.
            ItemDimensions = new Size(totalHeight, maxItemHeight);

            //Get boardItem and undo constraints
            var listBoxWrapper = FindGrowableAncestor();
            // On live and read-only boards there is no container to grow, so only ItemDimensions
            // changes.
            if (listBoxWrapper != null)
            {
                // The container's extra height beyond this view is kept so the new board height
                // still fits it.
                var difference = listBoxWrapper.ActualHeight - this.ActualHeight;
                var parent = listBoxWrapper.DataContext as CanvasBoardItem;

                parent.Width = totalWidth;
                parent.Height = pageHeight + difference;
            }
        }
        
        /// <summary>
        /// Used to grow the size of a board item when needed. Searches up the visual tree until it finds the
        /// CanvasBoardItemGrid and returns the ContentPresentor holding it. Returns null on live and read-only boards.
        /// 
        /// Assumes an object structure like:
        /// 
        /// ScalarsListBox (Content Presentor with the CanvasBoardItem as its context)
        /// \_ ScalarView (UserControl which is the content of the CanvasBoardItem)
        /// |_  ScalarsListBox
        /// |_  ScalarsNameLabel
        /// |_ 'ScalarltemPresenters' (content presentor with a ScalarViewModel as its context)
        /// |_ ExpandScalar polygon
        /// </summary>
        /// <returns></returns>
        private FrameworkElement FindGrowableAncestor()
        {
            // The cast throws if a visual parent is not a FrameworkElement.
            Func<FrameworkElement, FrameworkElement> getParent = x =>
                (FrameworkElement)VisualTreeHelper.GetParent(x);

            FrameworkElement result = getParent(this);

            do
            {
                // The board item grid's own parent must be a ContentPresenter; anything else
                // throws.
                if (result.Name == "CanvasBoardItemGrid")
                    return getParent(result) as ContentPresenter ??
                        throw new InvalidOperationException("Cannot find a parent in ScalarView's ancestry to resize");

                // These named ancestors mark boards that cannot be resized, and null tells callers
                // to skip resizing.
                if (result.Name == "LiveBoardContentPresentor" || result.Name == "readOnlyBoardGrid")
                    return null;

                result = getParent(result);
            }
            while (result != null);

            // Reaching the root without any of the three named ancestors throws, so this view must
            // be hosted in one of those boards.
            throw new InvalidOperationException("Cannot find a parent in ScalarView's ancestry to resize");
        }

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the tunnelling event handled also means the paired bubbling MouseDown is
            // raised already handled, so ordinary MouseDown handlers on this grid's elements do
            // not see it.
            e.Handled = true;  
        }

        private void ToggleFixedMode_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // With no ScalarViewModel the toggle command is disabled.
            e.CanExecute = DataContext != null;
        }

        private void ToggleFixedMode_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DataContext?.ToggleFixedAndTuned();
        }

        /// <summary>
        /// With no view model CanExecute is left at its default of false; otherwise the view
        /// model's undo command decides, with the view model passed as its parameter.
        /// </summary>
        private void CanUndo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (DataContext is not null)
            {
                e.CanExecute = DataContext.CalibrationCommands.UndoCommand.CanExecute(DataContext);
            }
        }

        private void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DataContext?.CalibrationCommands.UndoCommand.Execute(DataContext);
        }

        /// <summary>
        /// Same pattern as undo: false without a view model, otherwise the view model's redo
        /// command decides.
        /// </summary>
        private void CanRedo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (DataContext is not null)
            {
                e.CanExecute = DataContext.CalibrationCommands.RedoCommand.CanExecute(DataContext);
            }
        }

        private void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DataContext?.CalibrationCommands.RedoCommand.Execute(DataContext);
        }

        private void UserControl_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Tells the view model whether keyboard focus is anywhere inside this view, passing
            // the new true or false value.
            DataContext?.UpdateFocusedInstance((bool)e.NewValue);
        }

        private void StringScalarTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The below prevents certain characters from being typed while the textbox edit controls are active
            if (sender is TextBox textBox)
            {
                if (textBox.DataContext is StringScalarTuneItemViewModel stringScalarTuneItemViewModel)
                {
                    // Typed text is rejected when it contains any disallowed character. When
                    // DisallowedCharacters is null, the comparison with true is false and the text
                    // is allowed.
                    if (stringScalarTuneItemViewModel.Data.TuneItem.DisallowedCharacters?.Any(x => e.Text.Contains(x)) == true)
                    {
                        e.Handled = true;
                    }
                }
            }
        }
    }
}
