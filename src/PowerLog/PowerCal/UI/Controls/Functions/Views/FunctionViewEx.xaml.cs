/*
 * Shows a function's key/value data grid in a split panel, with an optional line graph in the
 * second pane. When the DataContext changes, the view moves its PropertyChanged and DeselectAll
 * subscriptions from the old view model to the new one and passes it the display indexes of the
 * key and value columns. Key and edit handlers start cell editing on numeric keys and write the
 * edited text to every selected cell, wrapping multi-cell writes in one undo transaction.
 * Switching the secondary display goes through SetSecondaryDisplayMode, which saves and restores
 * the enabled split-panel layout and the graph zoom. SetDisplayState and GetGraphViewState move
 * that layout and zoom in and out of the view, with the zoom stored as four floats.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using PowerCal.UI.Controls.Boards;
using PowerCal.UI.Controls.Enums;
using PowerCal.UI.Controls.Extensions;
using PowerCal.UI.Controls.SerializeHelp;
using Ixravo.PowerCal.UI.SerializeHelp;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.Functions;
using Ixravo.PowerCal.ViewModels.Maps;
using Ixravo.Utils;
using WindowsCommon;

namespace PowerCal.UI.Controls.Functions.Views
{
    public partial class FunctionViewEx
    {
        /// <summary>
        /// Padding added to the grid's size when splitter positions and panel maximum sizes are
        /// computed; SplitPanelPadding picks this value on the tuning board and the next one on the
        /// live board.
        /// </summary>
        public static readonly double TuningBoardSplitPanelPadding = 20;
        public static readonly double LiveBoardSplitPanelPadding = 56.28;
        /// <summary>
        /// Defaults to true; ChartOpenCommand can execute only while this is true.
        /// </summary>
        public static readonly DependencyProperty ShowGraphButtonProperty =
            DependencyProperty.Register(nameof(ShowGraphButton),
                typeof(bool), typeof(FunctionViewEx), new PropertyMetadata(true));

        /// <summary>
        /// Created on the first switch to LineGraph and then reused, so its saved zoom state
        /// outlives hiding and reshowing the graph.
        /// </summary>
        private FunctionGraph _FnGraph;

        /// <summary>
        /// NaN marks a size not yet measured; FunctionView_Loaded fills each one once from the
        /// grid's actual size, so later Loaded events keep the first measurement.
        /// </summary>
        private double InitialFunctionWidth = double.NaN;
        private double InitialFunctionHeight = double.NaN;

        // allows the secondary splitter to enable defaults in the system
        private readonly SplitPanelState SecondaryDisplayDisabledSplitPanelState;

        /// <summary>
        /// Layout applied whenever the graph is shown; it is replaced by the live panel state when
        /// the graph is hidden, and by an incoming state in SetDisplayState.
        /// </summary>
        private SplitPanelState SecondaryDisplayEnabledSplitPanelState;

        public FunctionViewEx()
        {
            InitialFunctionWidth = double.NaN;
            InitialFunctionHeight = double.NaN;

            // Infinite maximum sizes leave the grid panel unconstrained while it has the whole
            // panel to itself.
            SecondaryDisplayDisabledSplitPanelState = new SplitPanelState
            {
                Orientation = SplitPanelOrientation.Horizontal,
                SplitterPosition = 1, // collapse the Panel2Content,all the panel real estate goes to Panel1Content
                ArePanelsSwapped = false,
                DataGridPanelMaxHeight = double.PositiveInfinity,
                DataGridPanelMaxWidth = double.PositiveInfinity
            };

            // NaN maximum sizes act as placeholders that SetSecondaryDisplayMode fills from the
            // grid's measured size plus padding on its first call.
            SecondaryDisplayEnabledSplitPanelState = new SplitPanelState
            {
                Orientation = SplitPanelOrientation.Horizontal,
                SplitterPosition = 0.5,
                ArePanelsSwapped = false,
                DataGridPanelMaxHeight = double.NaN,
                DataGridPanelMaxWidth = double.NaN
            };

            // The handlers below use the named XAML elements, so they are attached only after
            // InitializeComponent has created them.
            InitializeComponent();
            Loaded += FunctionView_Loaded;
            DataContextChanged += FunctionView_DataContextChanged;
        }

        #region BaseClasses.SplitPanelViewBase Virtual Members Override

        public override SplitPanelControl SplitPanel => splitPanel;

        #endregion BaseClasses.SplitPanelViewBase Virtual Members Override

        #region Properties

        public bool ShowGraphButton
        {
            get { return (bool) GetValue(ShowGraphButtonProperty); }
            set { SetValue(ShowGraphButtonProperty, value); }
        }

        /// <summary>
        /// Hides the base DataContext with a typed one that returns null when the base value is of
        /// another type, which is why the handlers check for null.
        /// </summary>
        public new FunctionTuneItemViewModelEx DataContext
        {
            get => base.DataContext as FunctionTuneItemViewModelEx;
            set => base.DataContext = value;
        }

        private ICommand _ChartOpenCommand;
        public ICommand ChartOpenCommand
        {
            get => _ChartOpenCommand ??     //lazy init 
                   (_ChartOpenCommand = new RelayCommand(ChartOpenCommand_Executed,
                       ChartOpenCommand_CanExecute));
            private set => _ChartOpenCommand = value;
        }

        /// <summary>
        /// Uses the larger live-board padding when the live board is active, otherwise the
        /// tuning-board padding.
        /// </summary>
        private double SplitPanelPadding => IsLiveBoardActive ? LiveBoardSplitPanelPadding : TuningBoardSplitPanelPadding;

        #endregion BindableProperties

        #region EventHandling

        protected override string GetLiveBoardAutomationId()
        {
            return UiAutomationStrings.GetFunctionViewLiveBoardAutomationId(DataContext.Name);
        }

        protected override string GetTuningBoardAutomationId()
        {
            // Includes the instance count of this function's name, so several tuning-board views
            // of the same function get distinct automation ids.
            return UiAutomationStrings.GetFunctionViewTuningBoardAutomationId(DataContext.Name, GetInstanceCount(DataContext.Name));
        }

        private void OnDeselectAll(object sender, EventArgs e)
        {
            FunctionDataGrid.UnselectAllCells();
        }

        private void FunctionView_DataContextChanged(object sender,
            DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the old view model stops it from cancelling edits or clearing the
            // selection of this view after it has been replaced.
            FunctionTuneItemViewModelEx oldVm = e.OldValue as FunctionTuneItemViewModelEx;
            if (oldVm != null)
            {
                oldVm.PropertyChanged -= FunVm_PropertyChanged;
                oldVm.DeselectAllEvent -= OnDeselectAll;
            }



            FunctionTuneItemViewModelEx vm = e.NewValue as FunctionTuneItemViewModelEx;
            if (vm != null)
            {
                vm.PropertyChanged += FunVm_PropertyChanged;
                vm.DeselectAllEvent += OnDeselectAll;
                // The selection handler compares selected cells against these indexes to decide
                // whether the grid is read-only.
                vm.KeysColumnIndex = KeysColumn.DisplayIndex;
                vm.ValuesColumnIndex = ValuesColumn.DisplayIndex;
            }
        }

        private void FunVm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //we need that because the Function dataGrid (template columns) uses 
            //bindings in two separate modes at the same time (TwoWay and OneTime)
            if (DataContext == null)
            {
                return;
            }

            // Only a change away from Tune mode cancels the edit; a change back into Tune mode
            // leaves the grid as it is.
            if (e.PropertyName == "CurrentDisplayMode" &&
                DataContext.CurrentDisplayMode != CalibrationDisplayMode.Tune)
            {
                //if WDG is in edit state and we modify the CurrentDisplayMode
                //we need to reinitialize the UI cells bindings to the vm data
                FunctionDataGrid.CancelEdit();
            }
        }

        /// <summary>
        /// Loaded can fire more than once, so sizes are recorded only when still NaN, and the view
        /// model's column indexes are assigned again.
        /// </summary>
        private void FunctionView_Loaded(object sender, RoutedEventArgs e)
        {
            if (double.IsNaN(InitialFunctionWidth))
            {
                InitialFunctionWidth = FunctionDataGrid.ActualWidth;
            }

            if (double.IsNaN(InitialFunctionHeight))
            {
                InitialFunctionHeight = FunctionDataGrid.ActualHeight;
            }

            // Padding is applied before any splitter position below is computed from it.
            splitPanel.DataGridPadding = SplitPanelPadding;

            if (DataContext != null)
            {
                // assign the new block column indexes in order to be able to call methods
                // from the IDataGrid interface implementation
                DataContext.KeysColumnIndex = KeysColumn.DisplayIndex;
                DataContext.ValuesColumnIndex = ValuesColumn.DisplayIndex;

                // Might needs to be called again if the datapagemodel sets the FunctionTuneItemViewModel.IsActive property materialize
                if (IsLiveBoardActive)
                {
                    ClearAutomationId();
                }

                // it also might already be set from being loaded from the tunefile
                SetAutomationIdIfItIsEmpty();
            }

            // Example: grid width 300, live-board padding 56.28 and panel width 800 give (300 +
            // 56.28) / 800 ≈ 0.445. The position is stored before the mode switches to LineGraph
            // so the enabled state already holds it.
            if (IsLiveBoardActive)
            {
                // make it larger based on our desired padding values
                SecondaryDisplayEnabledSplitPanelState.SplitterPosition =
                    (FunctionDataGrid.ActualWidth + SplitPanelPadding) / SplitPanel.ActualWidth;
                SecondaryDisplayMode = SecondaryDisplayMode.LineGraph;
            }

            //we need to resize the splitter depending on the livebord orientation change
            SplitPanel.OrientationChangedCallback = ResizeLivebordSplitter;
        }

        /// <summary>
        /// Runs only in the live board with the graph shown: a horizontal layout sizes by the
        /// grid's width and a vertical one by its height. Example: height 200, padding 56.28, panel
        /// height 600 give about 0.427.
        /// </summary>
        private void ResizeLivebordSplitter()
        {
            if (SecondaryDisplayMode == SecondaryDisplayMode.LineGraph && IsLiveBoardActive)
            {
                //set the position so it fits
                if (UtilityViewOrientation == SplitPanelOrientation.Horizontal)
                {
                    SplitPanel.SetSplitterPosition((FunctionDataGrid.ActualWidth + SplitPanelPadding) /
                                                   SplitPanel.ActualWidth);
                }
                else
                {
                    SplitPanel.SetSplitterPosition((FunctionDataGrid.ActualHeight + SplitPanelPadding) /
                                                   SplitPanel.ActualHeight);
                }
            }
        }

        /// <summary>
        /// Acts only on cells of an editable grid; Ctrl+A selects every cell, and numeric keys
        /// either start editing or refocus the editor.
        /// </summary>
        private void Cell_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (sender is DataGridCell && !FunctionDataGrid.IsReadOnly)
            {
                if ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control &&
                    e.KeyboardDevice.IsKeyDown(Key.A))
                {
                    // ctrl+A pressed
                    FunctionDataGrid.SelectAllCells();
                }

                var dataGridCell = sender as DataGridCell;
                if (!dataGridCell.IsEditing)
                {
                    // Start editing on any primitive key or if char keys: 
                    // [0-9] | [NumPad0-NumPad9] | '-' | [NumPadMinus='Subtract'] | '.' | [Decimal]
                    if ((e.Key >= Key.D0 && e.Key <= Key.D9) ||
                        (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                        e.Key == Key.OemMinus ||
                        e.Key == Key.Subtract ||
                        e.Key == Key.OemPeriod ||
                        e.Key == Key.Decimal)
                    {
                        // The content template is applied before FindName so that the template's
                        // "textBox" element exists and can be found.
                        dataGridCell.IsEditing = true;
                        ((ContentPresenter)dataGridCell.Content).ApplyTemplate();
                        System.Windows.Controls.TextBox textBox =
                            (System.Windows.Controls.TextBox)((ContentPresenter)dataGridCell.Content)
                            .ContentTemplate
                            .FindName("textBox", (FrameworkElement)dataGridCell.Content);

                        // Runs at Background priority so the text box is focused and its text
                        // selected only after higher-priority dispatcher work for the new edit
                        // state has run.
                        textBox.Dispatcher.Invoke(() =>
                        {
                            textBox.Focus();
                            textBox.SelectAll();
                        }, System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
                else
                {
                    System.Windows.Controls.TextBox textBox =
                        (System.Windows.Controls.TextBox)((ContentPresenter)dataGridCell.Content).ContentTemplate
                        .FindName("textBox", (FrameworkElement)dataGridCell.Content);
                    // Numeric keys pressed while the editor has lost focus give focus back to it
                    // and select its text.
                    if ((e.Key >= Key.D0 && e.Key <= Key.D9) ||
                        (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                        e.Key == Key.OemMinus ||
                        e.Key == Key.Subtract ||
                        e.Key == Key.OemPeriod)
                    {
                        //We need to reselect/ refocus in case of change of selection
                        if (!textBox.IsFocused)
                        {
                            textBox.Focus();
                            textBox.SelectAll();
                        }
                    }
                    else if (e.Key >= Key.A && e.Key <= Key.Z) //ignore all letter keys
                    {
                        // Marking letter keys handled keeps them out of the numeric editor.
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Escape)
                    {
                        // Escape reloads the text box from its bound source, which discards the
                        // typed text.
                        BindingExpression be = BindingOperations.GetBindingExpression(textBox, TextBox.TextProperty);
                        be?.UpdateTarget();
                    }
                }
            }
        }

        /// <summary>
        /// First drops selected cells in hidden columns, then sets read-only. Since &amp;&amp;
        /// binds tighter than ||, the grid is read-only outside Tune mode or when the selection
        /// spans both the key and the value column; in Tune mode, keys alone or values alone stay
        /// editable.
        /// </summary>
        private void FunctionDataGrid_SelectedCellsChanged(object sender,
            SelectedCellsChangedEventArgs e)
        {
            if (DataContext != null)
            {
                if ((sender as DataGrid).SelectedCells.Any(x => x.Column.Visibility != Visibility.Visible))
                {
                    System.Collections.Generic.List<int> hiddenColumns =
                        (sender as DataGrid).SelectedCells
                            .Where(x => x.Column.Visibility != Visibility.Visible).Select(x => x.Column.DisplayIndex)
                            .Distinct().ToList();

                    // Rebuilds the selection from all selected indexes whose X (column) is not one
                    // of the hidden display indexes.
                    SelectionInformation filteredIndexes = DataGridExtensions.GetSelection(
                        (sender as DataGrid).GetSelectionInfo()
                            .SelectedIndexes.Where(x => !hiddenColumns.Contains(x.X)).ToList());

                    (sender as DataGrid).SetSelection(filteredIndexes);
                }

                (sender as DataGrid).IsReadOnly = DataContext.CurrentDisplayMode != CalibrationDisplayMode.Tune ||
                                                  (sender as DataGrid).SelectedCells.Any(sc =>
                                                      sc.Column.DisplayIndex == DataContext.KeysColumnIndex) &&
                                                  (sender as DataGrid).SelectedCells.Any(sc =>
                                                      sc.Column.DisplayIndex == DataContext.ValuesColumnIndex);
            }
        }

        /// <summary>
        /// Copies the edited text to every selected cell. Example: three selected cells and the
        /// text "1.5" set each DisplayValue to "1.5" within one undo transaction; a single cell is
        /// written without starting a transaction.
        /// </summary>
        private void FunctionDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;
            //As a rule we don't process escape pressed cell editing as they cancel the modifications made
            if (!Keyboard.IsKeyDown(Key.Escape) && DataContext.CurrentDisplayMode == CalibrationDisplayMode.Tune &&
                dataGrid != null)
            {
                if (e.EditingElement is ContentPresenter)
                {
                    ContentPresenter parent = e.EditingElement as ContentPresenter;
                    TextBox tb =
                        parent.ContentTemplate.FindName("textBox", parent) as TextBox;
                    if (tb != null)
                    {
                        if (dataGrid.SelectedCells.Count > 1)
                        {
                            DataContext?.StartUndoTransaction();
                        }

                        string text = tb.Text;
                        foreach (DataGridCellInfo cell in dataGrid.SelectedCells)
                        {
                            // The row is indexed by the column's display index, so the data
                            // table's column order has to match the grid's display order.
                            var cellValue = ((System.Data.DataRowView)cell.Item).Row[cell.Column.DisplayIndex];
                            ((Ixravo.PowerCal.ViewModels.Interfaces.ICellValueViewModel)cellValue).DisplayValue = text;
                        }

                        if (dataGrid.SelectedCells.Count > 1)
                        {
                            DataContext?.EndUndoTransaction();
                        }
                    }
                }
            }
        }

        private void CanUndo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (DataContext != null)
            {
                // If there is no DataContext, CanExecute keeps its default of false, which
                // disables Undo.
                e.CanExecute = DataContext.CalibrationCommands.UndoCommand.CanExecute(DataContext.Data);
            }
        }

        private void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext != null)
            {
                DataContext.CalibrationCommands.UndoCommand.Execute(DataContext.Data);
            }
        }

        private void CanRedo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (DataContext != null)
            {
                e.CanExecute = DataContext.CalibrationCommands.RedoCommand.CanExecute(DataContext.Data);
            }
        }

        private void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext != null)
            {
                DataContext.CalibrationCommands.RedoCommand.Execute(DataContext.Data);
            }
        }

        #endregion EventHandling

        #region BaseClasses.SplitPanelViewBase Abstract Implementation

        /// <summary>
        /// Only a FunctionGraph in the second pane counts as the LineGraph mode; any other content,
        /// or none, is None.
        /// </summary>
        protected override SecondaryDisplayMode GetSecondaryDisplayMode(UIElement utilityViewContent)
        {
            return utilityViewContent is FunctionGraph
                ? SecondaryDisplayMode.LineGraph
                : SecondaryDisplayMode.None;
        }

        protected override void SetSecondaryDisplayMode(SecondaryDisplayMode value)
        {
            // Whether the graph was showing is read before the panel content changes, so the None
            // branch knows whether there is a layout to save.
            bool isSecondaryViewActive = GetSecondaryDisplayMode(splitPanel.Panel2Content) != SecondaryDisplayMode.None;

            // On the first call, the NaN maximum sizes are filled from the grid's current size
            // plus padding.
            if (double.IsNaN(SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxHeight))
            {
                SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxHeight =
                    FunctionDataGrid.ActualHeight + SplitPanelPadding;
            }

            if (double.IsNaN(SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxWidth))
            {
                SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxWidth =
                    FunctionDataGrid.ActualWidth + SplitPanelPadding;
            }

            // The constructor sets this to 0.5, so this applies only when a state assigned later
            // carries a NaN position; it then becomes the maximum grid width as a fraction of the
            // panel width.
            if (double.IsNaN(SecondaryDisplayEnabledSplitPanelState.SplitterPosition))
            {
                SecondaryDisplayEnabledSplitPanelState.SplitterPosition =
                    SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxWidth / SplitPanel.ActualWidth;
            }

            switch (value)
            {
                case SecondaryDisplayMode.None:

                    // The layout and zoom are saved only while the graph is showing, so choosing
                    // None twice does not overwrite them with the collapsed layout.
                    if (isSecondaryViewActive)
                    {
                        SecondaryDisplayEnabledSplitPanelState = SplitPanel.GetSplitPanelState();
                        _FnGraph?.SaveCurrentZoomState();
                    }

                    SplitPanel.SetSplitPanelState(SecondaryDisplayDisabledSplitPanelState);
                    splitPanel.Panel2Content = null; //will trigger a OnOrientationChanged event
                    break;

                case SecondaryDisplayMode.LineGraph:

                    // The graph is created once and attached only if the second pane is empty, so
                    // switching to LineGraph again does not replace it.
                    if (_FnGraph == null)
                    {
                        _FnGraph = new FunctionGraph();
                    }

                    if (splitPanel.Panel2Content == null)
                    {
                        splitPanel.Panel2Content = _FnGraph;
                    }

                    // The live board removes the grid's size limits so that the splitter position
                    // alone decides the layout.
                    if (IsLiveBoardActive)
                    {
                        SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxHeight = double.PositiveInfinity;
                        SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxWidth = double.PositiveInfinity;
                    }

                    // if the panel state was saved before the panel was hidden, set the size back
                    SplitPanel.SetSplitPanelState(SecondaryDisplayEnabledSplitPanelState);

                    // Restores the zoom saved when the graph was last hidden.
                    _FnGraph.ApplySavedZoomState();
                    break;

                default:
                    Log.Error(
                        $"Function views can not display in '{SecondaryDisplayMode}' mode");
                    break;
            }

            // Raised after every call, including an unsupported mode, so bindings to
            // SecondaryDisplayMode refresh.
            RaisePropertyChanged("SecondaryDisplayMode");
        }

        /// <summary>
        /// Toggles between LineGraph and None. The container resize callback runs before the mode
        /// changes, and the command does nothing in the live board.
        /// </summary>
        private void ChartOpenCommand_Executed(object a)
        {
            if (IsLiveBoardActive)
            {
                //ignore in LiveBoard context
                return;
            }

            ContainerResizeCallback?.Invoke();
            SecondaryDisplayMode = SecondaryDisplayMode == SecondaryDisplayMode.LineGraph
                ? SecondaryDisplayMode.None
                : SecondaryDisplayMode.LineGraph;
        }

        private bool ChartOpenCommand_CanExecute(object a) { return ShowGraphButton; }

        protected override void SetDisplayState(SplitPanelViewDisplayState value)
        {
            // Switching to None first saves any showing layout and zoom, and clears the second
            // pane, before the incoming state replaces them.
            SecondaryDisplayMode = SecondaryDisplayMode.None;

            if (value.SecondaryDisplayMode != SecondaryDisplayMode.None)
            {
                SecondaryDisplayEnabledSplitPanelState = value.SplitPanelState;
            }

            SecondaryDisplayMode = value.SecondaryDisplayMode;
            // The zoom is applied after the mode is set, so the graph exists when the mode is
            // LineGraph; if no graph was ever created, the zoom is ignored.
            SetGraphViewState(value.GraphViewState);
        }

        protected override List<float[]> GetGraphViewState()
        {
            // Returns one array of X, Y, Width and Height, or null when there is no graph or its
            // zoom rectangle equals default(Rect).
            return _FnGraph?.GetZoomState() is Rect zoomState && zoomState != default(Rect) ? new List<float[]>
            {
                new float[]
                {
                    (float) zoomState.X, (float) zoomState.Y, (float) zoomState.Width,
                    (float) zoomState.Height
                }
            } : null;
        }

        protected void SetGraphViewState(System.Collections.Generic.List<float[]> value)
        {
            // Accepts only exactly one array of exactly four floats, in the order
            // GetGraphViewState writes them; any other shape is ignored.
            if(value?.Count == 1 && value[0].Count() == 4)
            {
                float[] values = value[0];
                Rect zoomState = new Rect(values[0], values[1], values[2], values[3]);
                _FnGraph?.SetZoomState(zoomState);
            }
        }

        /// <summary>
        /// Raises PropertyChanged with this view as the sender, so bindings see changes such as
        /// SecondaryDisplayMode.
        /// </summary>
        protected void RaisePropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }

        #endregion BaseClasses.SplitPanelViewBase Abstract Implementation

        #region PropertyChanged Implementation

        public override event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion PropertyChanged Implementation
    }
}
