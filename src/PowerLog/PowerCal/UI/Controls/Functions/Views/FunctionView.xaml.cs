/*
 * Code-behind for a split-panel view that shows a function's data grid and, on demand, a
 * FunctionGraph in the second panel. SetSecondaryDisplayMode switches between grid only and grid
 * plus graph. When the graph is hidden it saves the enabled split-panel layout and the graph zoom,
 * and when the graph is shown it restores them. SetDisplayState and the graph-view-state methods
 * carry that layout and zoom through the serialized display state. Cell_KeyDown lets numeric keys
 * start editing a grid cell directly.
 */
using Microsoft.Win32;
using PowerCal.UI.Controls.BaseClasses;
using PowerCal.UI.Controls.DataGridHelpers;
using PowerCal.UI.Controls.Functions.Components;
using PowerCal.UI.Controls.Functions.ViewModels;
using PowerCal.UI.Controls.Functions.Converters;
using PowerCal.UI.Controls.Enums;
using PowerCal.UI.Controls.SerializeHelp;
using Ixravo.PowerCal.UI.SerializeHelp;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Functions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace PowerCal.UI.Controls.Functions.Views
{
    [Obsolete("FunctionView is not being used anymore replaced by FunctionViewEx")]
    public partial class FunctionView : SplitPanelViewBase
    {
        /// <summary>
        /// Chooses the split-panel padding, and when true, removes the grid panel's size limits in
        /// graph mode.
        /// </summary>
        public bool IsLiveBoardActive { get; set; } = false;

        public override Boards.SplitPanelControl SplitPanel
        {
            get { return splitPanel; }
        }
        /// <summary>
        /// Shared by all instances, this holds a per-name count that GetInstanceCount hands out.
        /// </summary>
        static readonly Dictionary<string, int> InstanceCounters = new Dictionary<string, int>();

        /// <summary>
        /// Created on the first switch to LineGraph and then kept, so its zoom state survives
        /// hiding and showing the graph again.
        /// </summary>
        private FunctionGraph _FnGraph = null;
        public bool ShowGraphButton
        {
            get { return (bool)GetValue(ShowGraphButtonProperty); }
            set { SetValue(ShowGraphButtonProperty, value); }
        }
        public static readonly DependencyProperty ShowGraphButtonProperty =
       DependencyProperty.Register("ShowGraphButton", typeof(bool), typeof(FunctionView),
                new PropertyMetadata(true));
        private void OnDeselectAll(object sender, EventArgs e)
        {
            FunctionDataGrid.UnselectAllCells();
        }
        public ICommand ChartOpenCommand
        {
            get
            {
                // The command is created lazily on first read, and whether it can execute follows
                // ShowGraphButton.
                return _ChartOpenCommand ?? (_ChartOpenCommand = new WindowsCommon.RelayCommand(ChartOpenCommand_Executed, ChartOpenCommand_CanExecute));
            }

            private set
            {
                _ChartOpenCommand = value;
            }
        }
        private ICommand _ChartOpenCommand = null;

        public static readonly double TuningBoardSplitPanelPadding = 20;
        public static readonly double LiveBoardSplitPanelPadding = 56.28; // It handles the horizontal scroll bar as well.
        /// <summary>
        /// Extra space added to the grid's measured size when the enabled layout's maximum sizes
        /// are first computed.
        /// </summary>
        private double SplitPanelPadding
        {
            get
            {
                if (IsLiveBoardActive == false)
                {
                    return TuningBoardSplitPanelPadding;
                }
                else
                {
                    return LiveBoardSplitPanelPadding;
                }
            }
        }
        protected void RaisePropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public override event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Grid-only layout: the splitter sits at the far end (1.0) and the grid panel has no size
        /// limits.
        /// </summary>
        private readonly SplitPanelState SecondaryDisplayDisabledSplitPanelState = new SplitPanelState
        {
            Orientation = Enums.SplitPanelOrientation.Horizontal,
            SplitterPosition = 1.0,
            ArePanelsSwapped = false,
            DataGridPanelMaxHeight = double.PositiveInfinity,
            DataGridPanelMaxWidth = double.PositiveInfinity
        };

        /// <summary>
        /// Grid-plus-graph layout. Its NaN limits mark values still to be measured from the grid on
        /// the first SetSecondaryDisplayMode call. The whole state is replaced by the live layout
        /// whenever the graph is hidden.
        /// </summary>
        private SplitPanelState SecondaryDisplayEnabledSplitPanelState = new SplitPanelState
        {
            Orientation = Enums.SplitPanelOrientation.Horizontal,
            SplitterPosition = 0.5,
            ArePanelsSwapped = false,
            DataGridPanelMaxHeight = double.NaN,
            DataGridPanelMaxWidth = double.NaN
        };

        private double InitialFunctionWidth = double.NaN;
        private double InitialFunctionHeight = double.NaN;

        public FunctionView()
        {
            #region Init
            InitializeComponent();
            Loaded += FunctionView_Loaded;
            DataContextChanged += FunctionView_DataContextChanged;
            #endregion
        }

        /// <summary>
        /// Returns the count before incrementing it, so the first call for a name gives 0, the next
        /// gives 1, and so on.
        /// </summary>
        private int GetInstanceCount(string name)
        {
            if (!InstanceCounters.TryGetValue(name, out var instanceCount))
            {
                instanceCount = 0;
            }

            InstanceCounters[name] = instanceCount + 1;
            return instanceCount;
        }

        private void SetAutomationIdIfItIsEmpty()
        {
        }

        #region Event Handler
        private void FunctionView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void FunVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        private void FunctionView_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Used to handle direct entry of cell contents that are not already in editing mode. Switches the cell to edit mode while passing the event to the textbox instead of the datagrid.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cell_KeyDown(object sender, KeyEventArgs e)
        {
            var cell = sender as DataGridCell;
            if (cell != null && !FunctionDataGrid.IsReadOnly)
            {
                // Ctrl+A selects all cells. The key then continues through the checks below, so in
                // edit mode the A is also marked as handled.
                if ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.KeyboardDevice.IsKeyDown(Key.A))
                {
                    FunctionDataGrid.SelectAllCells();
                }

                if (!cell.IsEditing)
                {
                    // Digits, minus and the decimal point start editing. The cell is put in edit
                    // mode and its template is applied so the "textBox" element can be found.
                    // Focus and select-all are then queued at Background priority, so they run
                    // after the pending layout and render work.
                    if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                        (e.Key >= Key.D0 && e.Key <= Key.D9) || e.Key == Key.OemMinus || e.Key == Key.Subtract ||
                        e.Key == Key.OemPeriod || e.Key == Key.Decimal)
                    {
                        cell.IsEditing = true;
                        ((ContentPresenter)cell.Content).ApplyTemplate();
                        var cellTB = ((ContentPresenter)cell.Content).ContentTemplate.FindName("textBox", ((ContentPresenter)cell.Content)) as TextBox;
                        cellTB.Dispatcher.Invoke(() =>
                        {
                            cellTB.Focus();
                            cellTB.SelectAll();
                        }, DispatcherPriority.Background);
                    }
                }
                else
                {
                    var cellTB = ((ContentPresenter)cell.Content).ContentTemplate.FindName("textBox", ((ContentPresenter)cell.Content)) as TextBox;
                    // Numeric keys bring focus back to the editor when it has lost focus, and
                    // select its existing text.
                    if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                        (e.Key >= Key.D0 && e.Key <= Key.D9) || e.Key == Key.OemMinus || e.Key == Key.Subtract || e.Key == Key.OemPeriod)
                    {
                        if (!cellTB.IsFocused)
                        {
                            cellTB.Focus();
                            cellTB.SelectAll();
                        }
                    }
                    else if (e.Key >= Key.A && e.Key <= Key.Z)
                    {
                        e.Handled = true; // prevents letters from being typed into the TextBox
                    }
                    else if (e.Key == Key.Escape)
                    {
                        // UpdateTarget reads the source value back into the TextBox, which
                        // discards the typed text.
                        BindingExpression be = BindingOperations.GetBindingExpression(cellTB, TextBox.TextProperty);
                        be?.UpdateTarget(); // reverts changes
                    }
                }
            }
        }

        private void FunctionDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
        }

        private void FunctionDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
        }
        #endregion

        #region Functions
        private void CanUndo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
        }

        private void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }

        private void CanRedo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
        }

        private void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// The graph counts as shown only when panel 2 holds a FunctionGraph; any other content
        /// reads as None.
        /// </summary>
        protected override Enums.SecondaryDisplayMode GetSecondaryDisplayMode(UIElement utilityViewContent)
        {
            return utilityViewContent is FunctionGraph ? Enums.SecondaryDisplayMode.LineGraph : Enums.SecondaryDisplayMode.None;
        }

        protected override void SetSecondaryDisplayMode(Enums.SecondaryDisplayMode value)
        {
            // Captured before any change, so the None case knows whether there is a live graph
            // layout to save.
            var secondaryDisplayCurrentlyEnabled = GetSecondaryDisplayMode(splitPanel.Panel2Content) != Enums.SecondaryDisplayMode.None;

            // On first use, the enabled layout is filled in: the maximum sizes come from the
            // grid's current size plus padding, and a missing splitter position is derived as that
            // width divided by the panel width. For example, a grid of 380 plus padding of 20
            // gives 400, which on an 800-wide panel gives 0.5.
            if (double.IsNaN(SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxHeight))
            {
                SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxHeight = FunctionDataGrid.ActualHeight + SplitPanelPadding;
            }

            if (double.IsNaN(SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxWidth))
            {
                SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxWidth = FunctionDataGrid.ActualWidth + SplitPanelPadding;
            }

            if (double.IsNaN(SecondaryDisplayEnabledSplitPanelState.SplitterPosition))
            {
                SecondaryDisplayEnabledSplitPanelState.SplitterPosition = SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxWidth / SplitPanel.ActualWidth;
            }

            switch (value)
            {
                case SecondaryDisplayMode.None:
                    if (secondaryDisplayCurrentlyEnabled)
                    {
                        // Saves the user's current layout and graph zoom before collapsing, so the
                        // next switch to LineGraph restores them.
                        SecondaryDisplayEnabledSplitPanelState = SplitPanel.GetSplitPanelState();
                        _FnGraph?.SaveCurrentZoomState();
                    }

                    SplitPanel.SetSplitPanelState(SecondaryDisplayDisabledSplitPanelState);
                    splitPanel.Panel2Content = null;
                    break;

                case SecondaryDisplayMode.LineGraph:
                    if (_FnGraph == null)
                    {
                        _FnGraph = new FunctionGraph();
                    }

                    if (splitPanel.Panel2Content == null)
                    {
                        splitPanel.Panel2Content = _FnGraph;
                    }

                    // On the live board the grid panel gets no size limits in graph mode, and this
                    // also stays in the saved layout.
                    if (IsLiveBoardActive == true)
                    {
                        SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxHeight = double.PositiveInfinity;
                        SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxWidth = double.PositiveInfinity;
                    }

                    SplitPanel.SetSplitPanelState(SecondaryDisplayEnabledSplitPanelState);
                    // Reapplies the zoom that was saved when the graph was last hidden.
                    _FnGraph.ApplySavedZoomState();
                    break;
                default:
                    Serilog.Log.Error($"Function views can not display in '{value}' mode");
                    break;
            }
            // Raised on every call, including the unsupported-mode case.
            RaisePropertyChanged("SecondaryDisplayMode");
        }

        private void ChartOpenCommand_Executed(object a)
        {
        }

        private bool ChartOpenCommand_CanExecute(object a)
        {
            return ShowGraphButton;
        }

        protected override void SetDisplayState(SplitPanelViewDisplayState value)
        {
            // Always changing from None to any other state to ensure state transitions properly
            SecondaryDisplayMode = Enums.SecondaryDisplayMode.None;

            // Only a state that shows the graph replaces the saved enabled layout; a None state
            // keeps the current one.
            if (value.SecondaryDisplayMode != Enums.SecondaryDisplayMode.None)
            {
                SecondaryDisplayEnabledSplitPanelState = value.SplitPanelState;
            }

            // Switching to the target mode applies that layout, and then the zoom is restored. If
            // no graph has been created, the zoom is ignored.
            SecondaryDisplayMode = value.SecondaryDisplayMode;
            SetGraphViewState(value.GraphViewState);
        }

        /// <summary>
        /// Serializes the graph zoom as a single float[4] of X, Y, Width and Height. It returns
        /// null when there is no graph or when the zoom is the all-zero default Rect.
        /// </summary>
        protected override List<float[]> GetGraphViewState()
        {
            List<float[]> graphViewState = null;
            if (_FnGraph?.GetZoomState() is Rect zoomState
                && zoomState != default)
            {
                graphViewState = new List<float[]>()
                {
                    new float[]
                    {
                        (float)zoomState.X,
                        (float)zoomState.Y,
                        (float)zoomState.Width,
                        (float)zoomState.Height
                    }
                };
            }
            return graphViewState;
        }

        protected void SetGraphViewState(List<float[]> value)
        {
            // Accepts only the exact shape that GetGraphViewState writes, a single array of four
            // floats; anything else, including null, is ignored.
            if (value?.Count == 1
                && value[0].Count() == 4)
            {
                float[] zoomState = value[0];

                var f = new Rect(zoomState[0], zoomState[1], zoomState[2], zoomState[3]);
                _FnGraph?.SetZoomState(f);
            }
        }
    }
}
