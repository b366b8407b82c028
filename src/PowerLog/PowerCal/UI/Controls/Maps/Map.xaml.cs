using Newtonsoft.Json;
using PowerCal.UI.Controls.Boards;
using PowerCal.UI.Controls.BaseClasses;
using PowerCal.UI.Controls.Extensions;
using PowerCal.UI.Controls.Maps.Controls;
using PowerCal.UI.Controls.Maps.Controls.Events;
using PowerCal.UI.Controls.Maps.Dialogs;
using PowerCal.UI.Controls.Maps.Views;
using PowerCal.UI.Controls.SerializeHelp;
using PowerCal.UserData;
using PowerCal.UserData.Interfaces;
using Ixravo.PowerCal.UI;
using Ixravo.PowerCal.UI.SerializeHelp;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Maps;
using Ixravo.UI.Utils;
using Ixravo.Utils;
using SciChart.Charting;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting3D;
using SciChart.Charting3D.RenderableSeries;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using WindowsCommon;

namespace PowerCal.UI.Controls.Maps
{
    /// <summary>
    /// Interaction logic for Map.xaml
    /// </summary>
    public partial class Map : SplitPanelViewBase, IDisposable
    {
        /// <summary>
        /// Static list of view and view-model type pairs filled by AddOverlayControlClass; because
        /// it is static, every Map instance shares it for the life of the process.
        /// </summary>
        private static List<Type[]> OverlayControlClasses = new List<Type[]>();

        /// <summary>
        /// Target for mouse wheel events relayed by ScrollViewer_PreviewMouseWheel; while it is
        /// null the relay does nothing.
        /// </summary>
        protected ScrollViewer ParentScrollViewer = null;
        /// <summary>
        /// Last selection read from the grid, copied to DataContext.CurrentSelection whenever the
        /// grid selection changes.
        /// </summary>
        private Ixravo.PowerCal.ViewModels.Maps.SelectionInformation CurrentCellSelection;
        /// <summary>
        /// When true, Datagrid_SelectedCellsChanged leaves both the stored selection and the view
        /// model untouched.
        /// </summary>
        private bool IgnoringGridUpdates = false;
        /// <summary>
        /// The default value is a Guid string created once, when this static field is initialized,
        /// so every Map that never sets ParentUID reports that same value.
        /// </summary>
        public static readonly DependencyProperty ParentUIDProperty =
            DependencyProperty.Register("ParentUID", typeof(string), typeof(Map), new PropertyMetadata(System.Guid.NewGuid().ToString()));

        /// <summary>
        /// Both type arguments are only recorded with typeof; no instance is created and no
        /// constraint is checked here.
        /// </summary>
        public static void AddOverlayControlClass<TView, TViewModel>()
        {
            OverlayControlClasses.Add(new[] { typeof(TView), typeof(TViewModel) });
        }

        public ICommand ContourOpenCommand { get; set; }

        private readonly PowerCal.UserData.Interfaces.IUserPreferenceStore PreferenceStore;

        public string ParentUID
        {
            get { return (string)GetValue(ParentUIDProperty); }
            set { SetValue(ParentUIDProperty, value); }
        }

        /// <summary>
        /// Hides the base DataContext behind a typed view. Any context that is not a
        /// MapTuneItemViewModel reads back as null, which is why several handlers below test for
        /// null. Setting it still goes through the base property.
        /// </summary>
        public new MapTuneItemViewModel DataContext 
        { 
            get { return base.DataContext as MapTuneItemViewModel; } 
            set { base.DataContext = value; } 
        }

        /// <summary>
        /// Registered under the name "IsLiveBoardActive", which matches the overriding property
        /// rather than this field's name; bindings use that name.
        /// </summary>
        public static readonly DependencyProperty IsLiveBoardModeActiveProperty =
            DependencyProperty.Register("IsLiveBoardActive", typeof(bool), typeof(Map), new PropertyMetadata(false));

        public override bool IsLiveBoardActive
        {
            get { return (bool)GetValue(IsLiveBoardModeActiveProperty); }
            set { SetValue(IsLiveBoardModeActiveProperty, value); }
        }

        /// <summary>
        /// Exposes the split panel named in the XAML so the base class can work on it.
        /// </summary>
        public override PowerCal.UI.Controls.Boards.SplitPanelControl SplitPanel
        {
            get { return this.splitPanel; }
        }

        /// <summary>
        /// Height that ArrangeOverride compares against to decide whether to shift the map up. It
        /// is set to ActualHeight on load, raised by NormalizerView_Loaded and reset by
        /// RemoveNormalizers.
        /// </summary>
        double InitalMapHeight = 0;

        /// <summary>
        /// Upward shift applied to MainMapGrid by ArrangeOverride. The matching 15 of
        /// VerticalPadding is added to the desired height in MeasureOverride and to the top margin
        /// of the normalizer view.
        /// </summary>
        int VerticalOffset = -15;
        int VerticalPadding = 15;
        /// <summary>
        /// Set while SurfaceMeshGraph_Loaded reassigns display settings, so that the ContourMap
        /// case of SetSecondaryDisplayMode does not add the mesh view again.
        /// </summary>
        public bool IsContourBeingLoaded { get; set; }
        /// <summary>
        /// Layout used when no secondary view is shown. A splitter at 1 gives the whole extent to
        /// the grid panel, and the grid panel has no size cap.
        /// </summary>
        private readonly SplitPanelState SecondaryDisplayDisabledSplitPanelState =
            new SplitPanelState { Orientation = PowerCal.UI.Controls.Enums.SplitPanelOrientation.Horizontal,
                                  SplitterPosition = 1,
                                  ArePanelsSwapped = false,
                                  DataGridPanelMaxHeight = double.PositiveInfinity,
                                  DataGridPanelMaxWidth = double.PositiveInfinity};

        /// <summary>
        /// Layout used when a secondary view is shown. The NaN fields mean "not yet known" and are
        /// filled from measured sizes in Map_Loaded. The whole object is replaced by the panel's
        /// current state when the secondary view closes, and by a restored state in
        /// SetDisplayState.
        /// </summary>
        private SplitPanelState SecondaryDisplayEnabledSplitPanelState =
            new SplitPanelState { Orientation = PowerCal.UI.Controls.Enums.SplitPanelOrientation.Horizontal,
                                  SplitterPosition = 0.5,
                                  ArePanelsSwapped = false,
                                  DataGridPanelMaxHeight = double.NaN,
                                  DataGridPanelMaxWidth = double.NaN };

        /// <summary>
        /// Cached mesh view, reused by AddSurfaceMeshGraph as long as its DataContext still matches
        /// the current SurfaceMeshViewModel.
        /// </summary>
        SurfaceMeshGraphView SurfaceMeshView;
        /// <summary>
        /// Width of mainMapArea captured once, on the first load off the live board; NaN until
        /// then.
        /// </summary>
        double initialMapWidth = double.NaN;
        /// <summary>
        /// Splitter position requested before the mesh view finished loading;
        /// SurfaceMeshGraph_Loaded applies it and then sets this back to NaN.
        /// </summary>
        double SplitPanelInitialWidth = double.NaN;

        /// <summary>
        /// Subscriptions to the normalizers' throttled TuneValueChanged events; both are disposed
        /// on every DataContext change and in Dispose.
        /// </summary>
        IDisposable YAxisNormalizerSubscriptionDisposer;
        IDisposable XAxisNormalizerSubscriptionDisposer;
        /// <summary>
        /// Added to the map area size whenever a splitter position or a grid-panel cap is computed
        /// from that size.
        /// </summary>
        const double SplitPanelPadding = 56.28d;

        public Map()
        {
            InitializeComponent();

            // Ignored on the live board. From None or Normalizer the mode becomes ContourMap; from
            // any other mode, such as ContourMap, it becomes None.
            this.ContourOpenCommand = new RelayCommand(x =>
                {
                    if (this.IsLiveBoardActive)
                        return;
                    this.SecondaryDisplayMode =
                            this.SecondaryDisplayMode != PowerCal.UI.Controls.Enums.SecondaryDisplayMode.None &&
                            this.SecondaryDisplayMode != PowerCal.UI.Controls.Enums.SecondaryDisplayMode.Normalizer ?
                                    PowerCal.UI.Controls.Enums.SecondaryDisplayMode.None :
                                    PowerCal.UI.Controls.Enums.SecondaryDisplayMode.ContourMap;
                });

            IsContourBeingLoaded = false;
        }

        protected override string GetLiveBoardAutomationId()
        {
            return UiAutomationStrings.GetMapViewLiveBoardAutomationId(DataContext.Name);
        }

        protected override string GetTuningBoardAutomationId()
        {
            // Unlike the live board id, this id also includes the instance count for the map's
            // name.
            return UiAutomationStrings.GetMapViewTuningBoardAutomationId(DataContext.Name, GetInstanceCount(DataContext.Name));
        }

        private void Map_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The previous view model is unhooked first so it no longer clears this grid's
            // selection.
            var oldDataContext = e.OldValue as MapTuneItemViewModel;
            if (oldDataContext != null)
                oldDataContext.DeselectAllEvent -= OnDeselectAll;

            var dataContext = e.NewValue as MapTuneItemViewModel;
            this.HorizontalAlignment = this.HorizontalAlignment;

            // Both normalizer subscriptions are torn down before new ones are made, so the old
            // model's events stop triggering refreshes of this grid.
            if (this.XAxisNormalizerSubscriptionDisposer != null)
            {
                this.XAxisNormalizerSubscriptionDisposer.Dispose();
                this.XAxisNormalizerSubscriptionDisposer = null;
            }
            if (YAxisNormalizerSubscriptionDisposer != null)
            {
                YAxisNormalizerSubscriptionDisposer.Dispose();
                YAxisNormalizerSubscriptionDisposer = null;
            }

            if (dataContext != null)
            {
                dataContext.DeselectAllEvent += OnDeselectAll;

                if (dataContext.XAxisNormalizer != null)
                {
                    // FromEventPattern finds the event by its name at run time. Throttle waits
                    // until 250 ms pass with no further TuneValueChanged, so a burst of changes
                    // gives a single refresh. Throttle signals off the UI thread, which is why
                    // BeginInvoke moves the work back onto the dispatcher.
                    var obs = Observable.FromEventPattern(dataContext.XAxisNormalizer, "TuneValueChanged")
                            .Throttle(TimeSpan.FromMilliseconds(250));
                    XAxisNormalizerSubscriptionDisposer = obs.Subscribe(o => Dispatcher.BeginInvoke(new Action(() =>
                            ProvideGridCoordinatesToOverlays())));
                     
                }
                if (dataContext.YAxisNormalizer != null)
                {
                    var obs = Observable.FromEventPattern(dataContext.YAxisNormalizer, "TuneValueChanged")
                            .Throttle(TimeSpan.FromMilliseconds(250));
                    YAxisNormalizerSubscriptionDisposer = obs.Subscribe(o => Dispatcher.BeginInvoke(new Action(() =>
                            ProvideGridCoordinatesToOverlays())));
                }

                // With both axes populated, the mesh view is shown if the current mode asks for
                // it. With either axis empty there is nothing to plot, so any secondary view is
                // removed.
                if (dataContext.XAxisValues.Any() && dataContext.YAxisValues.Any())
                {
                    if (this.SecondaryDisplayMode == PowerCal.UI.Controls.Enums.SecondaryDisplayMode.ContourMap)
                        AddSurfaceMeshGraph(dataContext);
                }
                else
                {
                    RemoveContour();
                    RemoveNormalizers();
                }


                // On the live board, an existing mesh view is rebuilt against the new
                // SurfaceMeshViewModel, and an existing normalizer view is pointed at the new axis
                // normalizers. The enabled layout is then made uncapped with an unknown splitter
                // position and applied.
                if (this.IsLiveBoardActive)
                {
                    if (this.SurfaceMeshView != null)
                    {
                        this.SurfaceMeshView = new SurfaceMeshGraphView
                        {
                            DataContext = dataContext.SurfaceMeshViewModel
                        };
                        if (this.SecondaryDisplayMode == PowerCal.UI.Controls.Enums.SecondaryDisplayMode.ContourMap)
                            AddSurfaceMeshGraph(dataContext);
                    }

                    if (SplitPanel.Panel2Content is NormalizerView normView)
                    {
                        normView.XNormalizer = this.DataContext.XAxisNormalizer;
                        normView.YNormalizer = this.DataContext.YAxisNormalizer;
                    }

                    SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxHeight = double.PositiveInfinity;
                    SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxWidth = double.PositiveInfinity;
                    // NaN marks the splitter position as unknown; on the live board Map_Loaded
                    // computes it again from the map area width.
                    SecondaryDisplayEnabledSplitPanelState.SplitterPosition = double.NaN;
                    this.SplitPanel.ForceMaxSizes = false;
                    this.SplitPanel.SetSplitPanelState(SecondaryDisplayEnabledSplitPanelState);
                }
                // Overlay coordinates are refreshed once the layout for the new context has run.
                ScheduleOverlayUpdate();
            }
        }

        /// <summary>
        /// Raised by the view model's DeselectAllEvent.
        /// </summary>
        private void OnDeselectAll(object sender, EventArgs e)
        {
            datagrid.UnselectAllCells();
        }

        /// <summary>
        /// Marking the request handled stops enclosing scroll viewers from scrolling to the grid
        /// element that raised it.
        /// </summary>
        private void Datagrid_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Reads the selection through DataGridExtensions.GetSelectionInfo and hands it to the view
        /// model, unless IgnoringGridUpdates is set; this requires a non-null DataContext.
        /// </summary>
        private void Datagrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (!this.IgnoringGridUpdates)
            {
                this.CurrentCellSelection = DataGridExtensions.GetSelectionInfo(datagrid);
                DataContext.CurrentSelection = this.CurrentCellSelection;
            }
        }

        /// <summary>
        /// Column and row positions move when the grid resizes or first loads, so each of these
        /// events queues an overlay refresh.
        /// </summary>
        private void Datagrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.ScheduleOverlayUpdate();
        }

        private void datagrid_Loaded(object sender, RoutedEventArgs e)
        {
            this.ScheduleOverlayUpdate();
        }

        /// <summary>
        /// Completes the enabled split state from measured sizes. Example: with mainMapArea 400
        /// wide and 300 high and SplitPanel 1000 wide, the caps become 456.28 by 356.28 and the
        /// splitter (200 + 56.28) / 1000 = 0.25628.
        /// </summary>
        private void Map_Loaded(object sender, RoutedEventArgs e)
        {
            if (double.IsNaN(this.SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxHeight))
            {
                this.SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxHeight = mainMapArea.ActualHeight + SplitPanelPadding;
            }

            if (double.IsNaN(this.SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxWidth))
            {
                this.SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxWidth = mainMapArea.ActualWidth + SplitPanelPadding;
            }

            if (double.IsNaN(this.SecondaryDisplayEnabledSplitPanelState.SplitterPosition))
            {
                this.SecondaryDisplayEnabledSplitPanelState.SplitterPosition = (mainMapArea.ActualWidth / 2 + SplitPanelPadding) / this.SplitPanel.ActualWidth;
            }

            // On the live board the automation id is cleared first, so SetAutomationIdIfItIsEmpty
            // always sets it again; elsewhere an id is set only when none exists yet.
            if (DataContext != null)
            {
                if (IsLiveBoardActive)
                {
                    ClearAutomationId();
                }
                SetAutomationIdIfItIsEmpty();
            }

            // The live board drops the caps and moves the splitter just past the full map width;
            // with the sizes above that is (400 + 56.28) / 1000 = 0.45628. The mesh view is added
            // only when the panel is empty, both axes have values and the mode is ContourMap.
            if (IsLiveBoardActive)
            {
                SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxHeight = double.PositiveInfinity;
                SecondaryDisplayEnabledSplitPanelState.DataGridPanelMaxWidth = double.PositiveInfinity;
                SecondaryDisplayEnabledSplitPanelState.SplitterPosition = (mainMapArea.ActualWidth + SplitPanelPadding) / this.SplitPanel.ActualWidth;

                if (this.SplitPanel.Panel2Content == null &&
                    this.DataContext.XAxisValues.Any() && this.DataContext.YAxisValues.Any() &&
                    this.SecondaryDisplayMode == PowerCal.UI.Controls.Enums.SecondaryDisplayMode.ContourMap)
                {
                    AddSurfaceMeshGraph(this.DataContext);

                    this.SplitPanel.ForceMaxSizes = false;
                    this.SplitPanel.SetSplitPanelState(SecondaryDisplayEnabledSplitPanelState);
                }
            }
            else
            {
                // Off the live board, the rest waits for Render priority so that the scroll viewer
                // extents are measured before they become the grid panel's maximum size.
                Dispatcher.BeginInvoke(
                        DispatcherPriority.Render,
                        new Action(() =>
                        {
                            if (double.IsNaN(this.initialMapWidth))
                            {
                                this.initialMapWidth = mainMapArea.ActualWidth;
                            }

                            this.SplitPanel.SetDataGridPanelMaxSize(scrollViewer.ExtentWidth, scrollViewer.ExtentHeight);

                            if (this.DataContext != null)
                            {
                                // Each value is assigned to itself so that the base class setters
                                // run again now that the layout is measured.
                                this.SecondaryDisplayMode = this.SecondaryDisplayMode;
                                this.UtilityViewPosition = this.UtilityViewPosition;
                                this.UtilityViewOrientation = this.UtilityViewOrientation;
                            }
                        }));
            }

            // The starting height is kept for the pan-up test in ArrangeOverride, and overlay
            // coordinates are pushed once loading finishes.
            InitalMapHeight = this.ActualHeight;
            Dispatcher.BeginInvoke(new Action(() => ProvideGridCoordinatesToOverlays()));

            // The live board splitter is fitted again whenever the split panel changes
            // orientation.
            this.SplitPanel.OrientationChangedCallback = this.ResizeLivebordSplitter;            
        }

        /// <summary>
        /// Clears the second panel whatever it holds, so this also removes a normalizer view.
        /// </summary>
        private void RemoveContour()
        {
            if (SplitPanel.Panel2Content != null)
            {
                SplitPanel.Panel2Content = null;
            }
        }

        /// <summary>
        /// Invoke with Send priority runs the body before returning. A new mesh view is made only
        /// when none exists or the cached one is bound to a different SurfaceMeshViewModel. Only a
        /// new view gets the Loaded handler, which detaches itself on its first call. The view also
        /// gets a reference back to this map. An exception raised inside the body is caught here
        /// and goes no further.
        /// </summary>
        protected void AddSurfaceMeshGraph(MapTuneItemViewModel mapVm)
        {
            try
            {
                var nav = DispatcherPriority.Send;
                this.Dispatcher.Invoke(nav, new Action(() =>
                    {
                        if (SurfaceMeshView == null || SurfaceMeshView.DataContext != this.DataContext.SurfaceMeshViewModel )
                        {
                            SurfaceMeshView = new SurfaceMeshGraphView
                            {
                                DataContext = this.DataContext.SurfaceMeshViewModel
                            };
                            SurfaceMeshView.Loaded += SurfaceMeshGraph_Loaded;
                        }

                        SplitPanel.Panel2Content = SurfaceMeshView;
                        this.SurfaceMeshView.MapView = this;
                }
                ));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns at once if a normalizer view is already shown, so repeated calls do not attach
        /// its handlers twice. The new view is bound to the X and Y normalizers of the current
        /// DataContext, which therefore must be non-null.
        /// </summary>
        private void ShowNormalizers()
        {
            if (this.SplitPanel.Panel2Content is NormalizerView)
                return;

            var normView = new NormalizerView();
            normView.Margin = new Thickness(0, VerticalPadding, 0, 0);
            normView.XNormalizer = this.DataContext.XAxisNormalizer;
            normView.YNormalizer = this.DataContext.YAxisNormalizer;
            normView.HorizontalAlignment = HorizontalAlignment.Left;
            normView.VerticalAlignment = VerticalAlignment.Stretch;
            normView.SelectedNormalizerChanged += this.NormalizerView_SelectedNormalizerChanged;
            normView.Loaded += this.NormalizerView_Loaded;

            SplitPanel.Panel2Content = normView;
        }

        /// <summary>
        /// When the normalizer view is taller than the recorded map height, that height grows to
        /// the larger of the view's scroll extent and its actual height, and layout runs again so
        /// ArrangeOverride sees the new value. Example: recorded 300, view 360, extent 420 gives
        /// 420.
        /// </summary>
        private void NormalizerView_Loaded(object sender, RoutedEventArgs e)
        {
            var view = sender as NormalizerView;

            if (view.ActualHeight > InitalMapHeight)
            {
                var scrollViewer = VisualTreeSearch.FindChild<ScrollViewer>(view);
                InitalMapHeight = scrollViewer.ExtentHeight > view.ActualHeight ?
                                        scrollViewer.ExtentHeight :
                                        view.ActualHeight;
                this.InvalidateMeasure();
                this.InvalidateArrange();
            }
        }

        /// <summary>
        /// Acts only when the second panel holds a normalizer view; the recorded map height then
        /// goes back to mainMapArea.Height.
        /// </summary>
        public void RemoveNormalizers()
        {
            if (SplitPanel.Panel2Content is NormalizerView)
            {
                SplitPanel.Panel2Content = null;
                InitalMapHeight = mainMapArea.Height;
            }
        }

        /// <summary>
        /// Runs once per new mesh view. The body is queued at Render priority and waited for. The
        /// self-assignments inside it run with IsContourBeingLoaded set, so the ContourMap path of
        /// SetSecondaryDisplayMode does not add the view again. In ContourMap mode it then fits the
        /// live board splitter and applies any position that SetSplitterPosition stored while the
        /// view was loading.
        /// </summary>
        private void SurfaceMeshGraph_Loaded(object sender, RoutedEventArgs e)
        {
            SurfaceMeshView.Loaded -= SurfaceMeshGraph_Loaded;

            if (DataContext != null)
            {
                IsContourBeingLoaded = false;
                var nav = DispatcherPriority.Render;
                this.Dispatcher.Invoke(nav, new Action(() =>
                {
                    IsContourBeingLoaded = true;

                    //Trigger changes in order to notify the parent
                    SecondaryDisplayMode = SecondaryDisplayMode;
                    UtilityViewPosition = UtilityViewPosition;

                    IsContourBeingLoaded = false;

                    if (SecondaryDisplayMode == PowerCal.UI.Controls.Enums.SecondaryDisplayMode.ContourMap)
                    {
                        if (IsLiveBoardActive)
                        {
                            ResizeLivebordSplitter();
                        }

                        if (!double.IsNaN(this.SplitPanelInitialWidth))
                        {
                            SplitPanel.SetSplitterPosition(this.SplitPanelInitialWidth);
                            this.SplitPanelInitialWidth = double.NaN;
                        }
                    }

                }));

            }
        }

        /// <summary>
        /// Acts only on the live board with a contour or normalizer view, and puts the splitter
        /// just past the map. Horizontal orientation uses widths; vertical uses heights. Example: a
        /// map area 300 high in a panel 900 high gives (300 + 56.28) / 900 ≈ 0.396.
        /// </summary>
        private void ResizeLivebordSplitter()
        {
            if (this.SecondaryDisplayMode == PowerCal.UI.Controls.Enums.SecondaryDisplayMode.ContourMap || this.SecondaryDisplayMode == PowerCal.UI.Controls.Enums.SecondaryDisplayMode.Normalizer)
            {
                if (IsLiveBoardActive)
                {
                    if (this.UtilityViewOrientation == PowerCal.UI.Controls.Enums.SplitPanelOrientation.Horizontal)
                    {
                        SplitPanel.SetSplitterPosition((mainMapArea.ActualWidth + SplitPanelPadding) / this.SplitPanel.ActualWidth);
                    }
                    else
                    {
                        SplitPanel.SetSplitterPosition((mainMapArea.ActualHeight + SplitPanelPadding) / this.SplitPanel.ActualHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Reserves VerticalPadding of extra height; a base desired height of 200 becomes 215.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var baseSize = base.MeasureOverride(constraint);
            return new Size(baseSize.Width, baseSize.Height + VerticalPadding);
        }

        /// <summary>
        /// Runs on every arrange pass. The headers are frozen again each time. MainMapGrid is then
        /// shifted up by 15 only when the chosen scroll viewer shows a horizontal scrollbar and the
        /// recorded map height is at least the height being arranged.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            Freeze(this.xyButton, SelectiveScrollingOrientation.None);
            Freeze(this.xAxisValues, SelectiveScrollingOrientation.Horizontal);
            Freeze(this.yAxisValues, SelectiveScrollingOrientation.Vertical);

            // This local scrollViewer is found in the visual tree and differs from the named
            // scrollViewer field that Freeze uses. A normalizer view taller than the map supplies
            // its own scroll viewer instead.
            var scrollViewer = VisualTreeSearch.FindChild<ScrollViewer>(mainMapArea);
            var normView = VisualTreeSearch.FindChild<NormalizerView>(this);
            if (normView != null && normView.ActualHeight > mainMapArea.ActualHeight)
                scrollViewer = VisualTreeSearch.FindChild<ScrollViewer>(normView);
            var shouldPanUp = InitalMapHeight >= arrangeBounds.Height;
            if (scrollViewer?.ComputedHorizontalScrollBarVisibility == Visibility.Visible && shouldPanUp)
            {
                MainMapGrid.RenderTransform = new TranslateTransform(0, VerticalOffset);
            }
            else
            {
                MainMapGrid.RenderTransform = new TranslateTransform(0, 0);
            }            


            return base.ArrangeOverride(arrangeBounds);
        }

        /// <summary>
        /// Gives the element a new TranslateTransform bound to the named scroll viewer's content
        /// offsets. A bound axis moves the element by the amount the content has scrolled along it.
        /// The orientation names the axes left unbound: None binds both, Horizontal binds only Y,
        /// Vertical binds only X, and Both removes the transform. Nothing happens until both the
        /// scroll viewer and the element exist.
        /// </summary>
        private void Freeze(UIElement element, SelectiveScrollingOrientation orientation)
        {
            if (this.scrollViewer != null && element != null)
            {
                // Bindings on the transform being replaced are cleared first, so it stops tracking
                // the scroll viewer once it is discarded.
                var oldTransform = element.RenderTransform;
                if (oldTransform != null)
                {
                    BindingOperations.ClearBinding(oldTransform, TranslateTransform.XProperty);
                    BindingOperations.ClearBinding(oldTransform, TranslateTransform.YProperty);
                }

                if (orientation == SelectiveScrollingOrientation.Both)
                {
                    element.RenderTransform = null;
                    return;
                }

                var transform = new TranslateTransform();

                if (orientation != SelectiveScrollingOrientation.Horizontal)
                {
                    var bindingX = new Binding("ContentHorizontalOffset");
                    bindingX.Source = this.scrollViewer;
                    BindingOperations.SetBinding(transform, TranslateTransform.XProperty, bindingX);
                }

                if (orientation != SelectiveScrollingOrientation.Vertical)
                {
                    var bindingY = new Binding("ContentVerticalOffset");
                    bindingY.Source = this.scrollViewer;
                    BindingOperations.SetBinding(transform, TranslateTransform.YProperty, bindingY);
                }

                element.RenderTransform = transform;
            }
        }

        private void datagrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Don't update values when editing is canceled
            if (Keyboard.IsKeyDown(Key.Escape))
                return;

            // In Tune mode the parsed text is written to every selected cell, not only the edited
            // one, with one undo entry of old and new value per cell; text that does not parse as
            // a double writes nothing. Example: with three cells selected and 12.5 typed, all
            // three cells become 12.5 and three undo entries are added.
            if (DataContext.CurrentDisplayMode == CalibrationDisplayMode.Tune)
            {
                // The datagrid filters characters out but when the edit box losses focus it will set the text
                // So we handle it here and filter it out before transfering it to the mapItem
                var newText = e.EditingElement as ContentPresenter;
                if (newText != null)
                {
                    var textBox = newText.ContentTemplate.FindName("textBox", newText) as TextBox;
                    if (textBox != null)
                    {
                        var text = textBox.Text;
    
                        double d = 0;
    
                        // Double.TryParse reads the text with the current culture's number format.
                        if (Double.TryParse(text, out d))

                        {
                            // SuppressUpdates and Unsuppress surround the whole loop, and
                            // SelectedCellsEdited is called once afterwards with the new value.
                            DataContext.SuppressUpdates();
                            foreach (DataGridCellInfo cell in datagrid.SelectedCells)
                            {
                                // Gotta have those arrays sorted correctly because the row and column are positionaly dependent to the DisplayValues
                                var item =  (Ixravo.PowerCal.ViewModels.Maps.MapValueViewModel)((DataRowView)cell.Item).Row[cell.Column.DisplayIndex];
                                DataContext.AddUndoRedoActions(item, item.CurrentValue, d);
                                item.CurrentValue = d;
                            }
                            DataContext.Unsuppress();

                            DataContext.SelectedCellsEdited(d);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles keys only for a writable grid. Ctrl+A selects every cell. On a cell that is not
        /// editing, a digit, minus or decimal key starts editing and focuses and selects the
        /// template's text box. In edit mode, digits refocus the text box, letters are swallowed
        /// and Escape reloads the text from its binding.
        /// </summary>
        private void Cell_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (cell != null && !datagrid.IsReadOnly)
            {
                if ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && (e.KeyboardDevice.IsKeyDown(Key.A)))
                {
                    this.datagrid.SelectAllCells();
                }

                if (!cell.IsEditing)
                {
                    if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                        || e.Key == Key.OemMinus || e.Key == Key.Subtract || e.Key == Key.OemPeriod || e.Key == Key.Decimal)
                    {
                        cell.IsEditing = true;
                        // ApplyTemplate runs first so that the "textBox" element exists before
                        // FindName looks it up.
                        var dgcp = ((ContentPresenter)cell.Content);
                        dgcp.ApplyTemplate();
                        TextBox target = (TextBox)dgcp.ContentTemplate.FindName("textBox", cell.Content as FrameworkElement);
                        // Invoke at Background priority lets higher-priority work queued earlier,
                        // such as layout of the editing template, run before focus moves.
                        target.Dispatcher.Invoke(new Action(() =>
                        {
                            target.Focus();
                            target.SelectAll();
                        }), DispatcherPriority.Background);
                    }
                }
                else
                {
                    var dgcp = ((ContentPresenter)cell.Content);
                    TextBox target = (TextBox)dgcp.ContentTemplate.FindName("textBox", cell.Content as FrameworkElement);
                    if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                        || e.Key == Key.OemMinus || e.Key == Key.Subtract || e.Key == Key.OemPeriod)
                    {
                        if (!target.IsFocused)
                        {
                            target.Focus();
                            target.SelectAll();
                        }
                    }
                    else if (e.Key >= Key.A && e.Key <= Key.Z)
                    {
                        // Marking letter keys handled keeps them out of the text box.
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Escape)
                    {
                        BindingExpression expression = BindingOperations.GetBindingExpression(target, TextBox.TextProperty);

                        if (expression != null)
                        {
                            // UpdateTarget copies the bound value back into the text box, dropping
                            // what was typed.
                            expression.UpdateTarget();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects every cell and moves focus to the top-left one.
        /// </summary>
        private void xyButton_Click(object sender, RoutedEventArgs e)
        {
            this.datagrid.SelectAllCells();
            this.datagrid.FocusCell(0, 0);
        }

        /// <summary>
        /// Starting a selection on either axis header clears the grid selection first.
        /// </summary>
        private void axisValues_SelectionStart(object sender, RoutedEventArgs e)
        {
            datagrid.UnselectAllCells();
        }

        /// <summary>
        /// Focus moves to the first row of the anchor column; an anchor of -1 is ignored.
        /// </summary>
        private void xAxisValues_SelectionEnd(object sender, SelectionEventArgs e)
        {
            if (e.Anchor != null)
            {
                if (e.Anchor.Value != -1)
                {
                    this.datagrid.FocusCell(0, e.Anchor.Value);
                }
            }
        }

        /// <summary>
        /// Mirrors header index changes onto grid columns, removals before additions, skipping
        /// index -1.
        /// </summary>
        private void xAxisValues_SelectedIndexesChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (int index in e.RemovedItems.Cast<int>())
            {
                if (index != -1)
                {
                    datagrid.DeselectColumn(index);
                }
            }

            foreach (int index in e.AddedItems.Cast<int>())
            {
                if (index != -1)
                {
                    datagrid.SelectColumn(index);
                }
            }
        }

        /// <summary>
        /// Shows a modal dialog when the view model reports any value out of range; this requires a
        /// non-null DataContext.
        /// </summary>
        public void CheckValuesInRange()
        {
            if (DataContext.GetOutOfRangeValues().Any())
            {
                new TuneValueOutOfRangeDialog().ShowDialog();
            }
        }

        /// <summary>
        /// Focus moves to the first column of the anchor row; an anchor of -1 is ignored.
        /// </summary>
        private void yAxisValues_SelectionEnd(object sender, SelectionEventArgs e)
        {
            if (e.Anchor != null)
            {

                if (e.Anchor.Value != -1)
                {
                    this.datagrid.FocusCell(e.Anchor.Value, 0);
                }
            }
        }

        /// <summary>
        /// Mirrors header index changes onto grid rows in the same way as the X header handler.
        /// </summary>
        private void yAxisValues_SelectedIndexesChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (int index in e.RemovedItems.Cast<int>())
            {
                if (index != -1)
                {
                    datagrid.DeselectRow(index);    
                }
            }

            foreach (int index in e.AddedItems.Cast<int>())
            {
                if (index != -1)
                {
                    datagrid.SelectRow(index);    
                }
            }
        }

        public override event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with this map as the sender; nothing happens while no handler is
        /// attached.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The increment commands are enabled only while at least one cell is selected.
        /// </summary>
        private void Increment_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (datagrid.SelectedCells.Count > 0)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void Increment_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter must be an IncrementType. Major picks the item's
            // MajorAdjustIncrement and any other value picks the minor one. Each selected cell
            // gets the increment added, so 10 with a minor step of 0.5 becomes 10.5. Unlike cell
            // editing, this records no undo entries.
            double inc = (IncrementType)e.Parameter == Ixravo.PowerCal.ViewModels.Enums.IncrementType.Major ?
                                ((BaseTuneItemViewModel)DataContext).TunableCalItem.MajorAdjustIncrement :
                                ((BaseTuneItemViewModel)DataContext).TunableCalItem.MinorAdjustIncrement;

            // Assure that the increment is only done once for the warning
            DataContext.SuppressUpdates();
            foreach (DataGridCellInfo cell in datagrid.SelectedCells)
            {
                // Gotta have those arrays sorted correctly because the row and column are positionaly dependent to the DisplayValues
                var item = (MapValueViewModel)((DataRowView)cell.Item).Row[cell.Column.DisplayIndex];
                item.CurrentValue = item.CurrentValue + inc;
            }
            DataContext.Unsuppress();
        }


        /// <summary>
        /// The copy is raised as a MouseWheelEvent on the parent scroll viewer. The original event
        /// is not marked handled, so this grid's own scroll viewer still receives the wheel too.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Relay mouse wheeling events up to the parent scrollviewer
            if (ParentScrollViewer != null)
            {
                var eventArg =
                  new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = UIElement.MouseWheelEvent;
                eventArg.Source = sender;
                ParentScrollViewer.RaiseEvent(eventArg);
            }
        }

        /// <summary>
        /// Toggles the normalizer view. Leaving it returns to ContourMap on the live board and to
        /// None elsewhere.
        /// </summary>
        private void HandleShowNormalizers(object sender, RoutedEventArgs e)
        {
            if (SecondaryDisplayMode == PowerCal.UI.Controls.Enums.SecondaryDisplayMode.Normalizer)
            {
                SecondaryDisplayMode = this.IsLiveBoardActive ?
                        PowerCal.UI.Controls.Enums.SecondaryDisplayMode.ContourMap :
                        PowerCal.UI.Controls.Enums.SecondaryDisplayMode.None;
            }
            else
            {
                SecondaryDisplayMode = PowerCal.UI.Controls.Enums.SecondaryDisplayMode.Normalizer;
            }
        }

        /// <summary>
        /// With no DataContext, CanExecute stays at its default of false. Undo and redo both pass
        /// the view model as the command parameter.
        /// </summary>
        private void CanUndo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (DataContext != null)
            {
                e.CanExecute = DataContext.CalibrationCommands.UndoCommand.CanExecute(this.DataContext);
            }
        }

        private void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext != null)
                DataContext.CalibrationCommands.UndoCommand.Execute(this.DataContext);
        }

        private void CanRedo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (DataContext != null)
            {
                e.CanExecute = DataContext.CalibrationCommands.RedoCommand.CanExecute(this.DataContext);
            }
        }

        private void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext != null)
                DataContext.CalibrationCommands.RedoCommand.Execute(this.DataContext);
        }

        /// <summary>
        /// Removes the mesh view from the panel, sets the mode to None and disposes both normalizer
        /// subscriptions.
        /// </summary>
        public void Dispose()
        {
            if (this.SurfaceMeshView != null)
            {
                this.SplitPanel.Panel2Content = null;
                this.SurfaceMeshView = null;
            }

            SecondaryDisplayMode = PowerCal.UI.Controls.Enums.SecondaryDisplayMode.None;

            if (this.XAxisNormalizerSubscriptionDisposer != null)
            {
                this.XAxisNormalizerSubscriptionDisposer.Dispose();
                this.XAxisNormalizerSubscriptionDisposer = null;
            }
            if (YAxisNormalizerSubscriptionDisposer != null)
            {
                YAxisNormalizerSubscriptionDisposer.Dispose();
                YAxisNormalizerSubscriptionDisposer = null;
            }
        }

        /// <summary>
        /// Attached only in Normalizer mode; a click on the map marks the map as the selected
        /// element.
        /// </summary>
        private void MapArea_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DataContext.SetSelectedElement(MapElementSelected.Map);
        }

        /// <summary>
        /// Maps the normalizer view's choice to the selected element; any value other than X or Y
        /// throws NotSupportedException.
        /// </summary>
        private void NormalizerView_SelectedNormalizerChanged(object sender, NormalizerSeletectedEventArgs e)
        {
            switch(e.SelectedNormalizer)
            {
                case Normalizer.X:
                    this.DataContext.SetSelectedElement(MapElementSelected.XNormalizer);
                    break;
                case Normalizer.Y:
                    this.DataContext.SetSelectedElement(MapElementSelected.YNormalizer);
                    break;
                default:
                    throw new NotSupportedException($"{e.SelectedNormalizer} is not currently supported");
            }
        }
         
        /// <summary>
        /// Builds two lists of (pixel, axis value) pairs in datagrid coordinates and hands them to
        /// an IGridAware overlay model. For each column, the horizontal centre of its row-0 cell is
        /// paired with the X axis value at that index. For each Y index, the vertical centre of
        /// that row's column-0 cell is paired with that Y value. Example: a cell at x 100 that is
        /// 40 wide gives 120. Nothing happens until the grid has loaded. If an exception occurs
        /// while collecting, OnCoordinateSpaceDefined is not called.
        /// </summary>
        private void ProvideGridCoordinatesToOverlays()
        {
            try
            {
                var vm = DataContext;

                if (vm?.OverlayModel != null)
                {
                    var gridAware = vm.OverlayModel as IGridAware;
                    if (gridAware != null && datagrid.IsLoaded)
                    {
                        var cxs = datagrid.Columns.Select((col, idx) => new { col, idx }).Select(el => new { el, cell = el.col.GetCellContent(datagrid.GetRow(0)) })
                                    .Select(a => Tuple.Create(a.cell.TranslatePoint(new Point(a.cell.ActualWidth * 0.5, 0), datagrid).X, vm.XAxisValues.ElementAt(a.el.idx).Value)).ToList();
                        var cys = Enumerable.Range(0, vm.YAxisValues.Count()).Select(idx => new { row =  datagrid.GetRow(idx), idx }).Select(el => new { el, cell = datagrid.Columns[0].GetCellContent(el.row) })
                                    .Select(a => Tuple.Create(a.cell.TranslatePoint(new Point(0, a.cell.ActualHeight * 0.5), datagrid).Y, vm.YAxisValues.ElementAt(a.el.idx).Value)).ToList();
                        gridAware.OnCoordinateSpaceDefined(cxs, cys);
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Derives the mode from the type of the second panel's content; any other content,
        /// including null, gives None.
        /// </summary>
        protected override Enums.SecondaryDisplayMode GetSecondaryDisplayMode(UIElement utilityViewContent)
        {
            PowerCal.UI.Controls.Enums.SecondaryDisplayMode retVal = PowerCal.UI.Controls.Enums.SecondaryDisplayMode.None;
            
            if (utilityViewContent is NormalizerView)
            {
                retVal = PowerCal.UI.Controls.Enums.SecondaryDisplayMode.Normalizer;
            }
            else if (utilityViewContent is SurfaceMeshGraphView)
            {
                retVal = PowerCal.UI.Controls.Enums.SecondaryDisplayMode.ContourMap;
            }

            return retVal;
        }

        /// <summary>
        /// The map click handler is removed first and added back only for Normalizer, so it is
        /// never attached twice.
        /// </summary>
        protected override void SetSecondaryDisplayMode(Enums.SecondaryDisplayMode value)
        {
            this.MapBorder.PreviewMouseLeftButtonDown -= this.MapArea_PreviewMouseLeftButtonDown;
            bool oldSecondaryDisplayOn = this.GetSecondaryDisplayMode(this.SplitPanel.Panel2Content) !=
                                                Enums.SecondaryDisplayMode.None;
            switch (value)
            { 
                // If a secondary view was open, its current split state is saved as the enabled
                // state, so the splitter position is restored the next time a secondary view
                // opens.
                case Enums.SecondaryDisplayMode.None:
                {
                    if (oldSecondaryDisplayOn)
                    {
                        this.SecondaryDisplayEnabledSplitPanelState = this.SplitPanel.GetSplitPanelState();
                    }
                    this.SplitPanel.SetSplitPanelState(this.SecondaryDisplayDisabledSplitPanelState);
                    this.RemoveContour();
                    this.RemoveNormalizers();
                    break;
                }
                // Skipped while SurfaceMeshGraph_Loaded is replaying settings, and when there is
                // no DataContext.
                case Enums.SecondaryDisplayMode.ContourMap:
                {
                    if (this.IsContourBeingLoaded == false &&
                        this.DataContext != null)
                    {
                        this.RemoveNormalizers();
                        this.AddSurfaceMeshGraph(this.DataContext);
                        this.SplitPanel.SetSplitPanelState(this.SecondaryDisplayEnabledSplitPanelState);
                    }
                    break;
                }
                case Enums.SecondaryDisplayMode.Normalizer:
                {
                        RemoveContour();
                        ShowNormalizers();
                        MapBorder.PreviewMouseLeftButtonDown += MapArea_PreviewMouseLeftButtonDown;                
                        this.SplitPanel.SetSplitPanelState(this.SecondaryDisplayEnabledSplitPanelState);
                    break;
                }
            }
        }

        /// <summary>
        /// Applied at once when the mesh view is loaded. Otherwise the value is kept for
        /// SurfaceMeshGraph_Loaded, which applies it only in ContourMap mode.
        /// </summary>
        protected override void SetSplitterPosition(double value)
        {
            if (this.SurfaceMeshView?.IsLoaded == true)
            {
                SplitPanel.SetSplitterPosition(value); 
            }
            else
            {
                this.SplitPanelInitialWidth= value;
            }
        }

        /// <summary>
        /// A stored split state is adopted only when its mode is not None. The mode is then applied
        /// directly, before the camera state, so that a mesh view created for ContourMap can
        /// receive the camera state.
        /// </summary>
        protected override void SetDisplayState(PowerCal.UI.Controls.SerializeHelp.SplitPanelViewDisplayState value)
        {
            if (value.SecondaryDisplayMode != Enums.SecondaryDisplayMode.None)
            {
                this.SecondaryDisplayEnabledSplitPanelState = value.SplitPanelState;
            }
            this.SetSecondaryDisplayMode(value.SecondaryDisplayMode);
            this.SetGraphViewState(value.GraphViewState);
        }

        /// <summary>
        /// Returns the mesh view's camera state as two float arrays, or null when there is no mesh
        /// view or it has no camera state.
        /// </summary>
        protected override List<float[]> GetGraphViewState()
        {
            List<float[]> graphViewCameraState = null;

            var cameraPositionState = this.SurfaceMeshView?.GetCameraState();

            if (cameraPositionState != null)
            {
                graphViewCameraState = new List<float[]> { cameraPositionState.Item1.ToArray(), cameraPositionState.Item2.ToArray() };
            }

            return graphViewCameraState;
        }

        /// <summary>
        /// Accepts exactly two arrays of three floats each. Any other shape, or a missing mesh
        /// view, leaves the camera unchanged.
        /// </summary>
        protected void SetGraphViewState(List<float[]> value)
        {
            if (value != null && value.Count == 2)
            {
                if (value.All(x => x.Count() == 3))
                {
                    var cameraState = new Tuple<Vector3, Vector3> (value[0].ToVector3(), value[1].ToVector3());
                    this.SurfaceMeshView?.SetCameraPosition(cameraState);    
                }
            }
        }

        /// <summary>
        /// Background priority runs the refresh after pending layout and render work, so cell
        /// positions are current. Each call queues its own refresh.
        /// </summary>
        protected void ScheduleOverlayUpdate()
        {
            this.Dispatcher.BeginInvoke(
                    DispatcherPriority.Background,
                    new Action(() => { ProvideGridCoordinatesToOverlays(); }));
        }
    }
}
