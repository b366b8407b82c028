/*
 * Displays a map as a SciChart 3D surface mesh, with a matching scatter series whose per-point
 * metadata carries selection. When the DataContext changes, the view detaches from the old view
 * model and rebuilds both series from the new one's CreateMesh result. It then binds the colour
 * range, picks a palette and hooks the view model's events. Value edits and selection changes flow
 * from the view model into the series, while point selection flows back to the data grid of the
 * Map in MapView. Camera position and target are saved on unload and restored on load or on a
 * context change.
 */
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting3D;
using SciChart.Charting3D.Model;
using SciChart.Charting3D.RenderableSeries;
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using SciChart.Charting;
using System.Runtime.ConstrainedExecution;
using PowerCal.UI.Controls.Maps.SurfaceMesh;
using PowerCal.UI.Controls.Extensions;
using Ixravo.PowerCal.ViewModels;
using PowerCal.UI.Controls.Maps.Views;
using System.ComponentModel;
using Ixravo.PowerCal.ViewModels.Maps;
using ICameraController = SciChart.Charting3D.ICameraController;
using Vector3 = SciChart.Charting3D.Vector3;
using DataGrid = System.Windows.Controls.DataGrid;
using System.Windows.Threading;
using System.Windows.Media.Media3D;
using System.Windows.Controls.Primitives;

namespace PowerCal.UI.Controls.Maps.Views
{
    /// <summary>
    /// 3D surface mesh view of a map
    /// </summary>
    public partial class SurfaceMeshGraphView : UserControl
    {
        /// <summary>
        /// Map control whose datagrid receives the selection mirrored from scatter points and the
        /// keyboard-focus requests. It has no default value, so it is null until set.
        /// </summary>
        public static readonly DependencyProperty MapViewProperty = DependencyProperty.Register(
           nameof(MapView),
           typeof(Map),
           typeof(SurfaceMeshGraphView),
           new PropertyMetadata());


        /// <summary>
        /// The three palettes are built once in the constructor, and SetCollorPallete only swaps
        /// which one the mesh uses.
        /// </summary>
        private SciChart.Charting3D.RenderableSeries.GradientColorPalette NormalPallet;
        private SciChart.Charting3D.RenderableSeries.GradientColorPalette DiffPallet;
        private SciChart.Charting3D.RenderableSeries.GradientColorPalette DisabledPallet;
        /// <summary>
        /// Camera position and target, captured on Unloaded or passed to SetCameraPosition. While
        /// it is null, ApplyInitialCameraState builds the default camera.
        /// </summary>
        private Tuple<Vector3, Vector3> InitialCameraState;
        public SurfaceMeshGraphView()
        {
            InitializeComponent();
            // Colours come from application resources, and a missing key falls back to
            // Transparent.
            HighColor = (Color?)Application.Current.TryFindResource("HighColor") ?? Colors.Transparent;
            MidColor = (Color?)Application.Current.TryFindResource("MidColor") ?? Colors.Transparent;
            LowColor = (Color?)Application.Current.TryFindResource("LowColor") ?? Colors.Transparent;
            DiffHighColor = (Color?)Application.Current.TryFindResource("DiffHighColor") ?? Colors.Transparent;
            DiffMidColor = (Color?)Application.Current.TryFindResource("DiffMidColor") ?? Colors.Transparent;
            DiffLowColor = (Color?)Application.Current.TryFindResource("DiffLowColor") ?? Colors.Transparent;
            DisabledHighColor = (Color?)Application.Current.TryFindResource("DisabledHighColor") ?? Colors.Transparent;
            DisabledLowColor = (Color?)Application.Current.TryFindResource("DisabledLowColor") ?? Colors.Transparent;
            DisabledMidColor = (Color?)Application.Current.TryFindResource("DisabledMidColor") ?? Colors.Transparent;

            NormalPallet = new SciChart.Charting3D.RenderableSeries.GradientColorPalette() { ContourColor = Colors.Black, ContourStrokeThickness = 2 };
            DiffPallet = new SciChart.Charting3D.RenderableSeries.GradientColorPalette() { ContourColor = Colors.Black, ContourStrokeThickness = 2 };
            DisabledPallet = new SciChart.Charting3D.RenderableSeries.GradientColorPalette() { ContourColor = Colors.Black, ContourStrokeThickness = 2 };
            // Each palette has high, mid and low stops at offsets 1, 0.5 and 0. The series'
            // Minimum and Maximum, bound in ResetMeshDataSeries, give the value range these
            // offsets span.
            NormalPallet.GradientStops.Add(new GradientStop(HighColor, 1));
            NormalPallet.GradientStops.Add(new GradientStop(MidColor, 0.5));
            NormalPallet.GradientStops.Add(new GradientStop(LowColor, 0));

            DiffPallet.GradientStops.Add(new GradientStop(DiffHighColor, 1));
            DiffPallet.GradientStops.Add(new GradientStop(DiffMidColor, 0.5));
            DiffPallet.GradientStops.Add(new GradientStop(DiffLowColor, 0));

            DisabledPallet.GradientStops.Add(new GradientStop(DisabledHighColor, 1));
            DisabledPallet.GradientStops.Add(new GradientStop(DisabledMidColor, 0.5));
            DisabledPallet.GradientStops.Add(new GradientStop(DisabledLowColor, 0));

            // All view-model wiring happens in this handler rather than in the constructor.
            this.DataContextChanged += SurfaceMeshGraphView_DataContextChanged;
        }

        /// <summary>
        /// Typed view of the inherited DataContext. The direct cast yields null when there is no
        /// context and throws if the context is of another type.
        /// </summary>
        public new SurfaceMeshGraphViewModel DataContext
        {
            get => (SurfaceMeshGraphViewModel)base.DataContext;
            set => base.DataContext = value;
        }

        public NonUniformGridDataSeries3D<double> MeshDataSeries { get; set; }

        public XyzDataSeries3D<double, double, double> ScatterPlotDataSeries { get; set; }

        public Color HighColor { get; set; }
        public Color MidColor { get; set; }
        public Color LowColor { get; set; }
        public Color DiffHighColor { get; set; }
        public Color DiffMidColor { get; set; }
        public Color DiffLowColor { get; set; }
        public Color DisabledHighColor { get; set; }
        public Color DisabledMidColor { get; set; }
        public Color DisabledLowColor { get; set; }

        public Map MapView
        {
            get => (Map)GetValue(MapViewProperty);
            set => SetValue(MapViewProperty, value);
        }

        private void SurfaceMeshGraphView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldController = e.OldValue as SurfaceMeshGraphViewModel;
            if (oldController != null)
            {
                // The callback is cleared only if it still points at this instance's handler, so a
                // callback another view has since installed is left alone.
                if (oldController.KeyboardRefocusRequestCallback == DataContext_KeyboardRefocusRequested)
                {
                    oldController.KeyboardRefocusRequestCallback = null;
                }

                oldController.MeshValueChanged -= DataContext_OnMeshValueChanged;
                oldController.SelectionInfoChanged -= DataContext_OnSelectionInfoChanged;

                oldController.MapViewModel.PropertyChanged -= HandleMapViewModel_PropertyChanged;
                // Detaches from the metadata of the current scatter points before
                // ResetMeshDataSeries replaces them.
                UnsubscribeIsSelectedEvents(ScatterPlotDataSeries);
            }

            var surfaceMeshVM = e.NewValue as SurfaceMeshGraphViewModel;
            if (surfaceMeshVM != null)
            {

                // The base DataContext already holds the new view model here, so
                // ResetMeshDataSeries can read it through DataContext.
                ResetMeshDataSeries(surfaceMeshVM);

                // View-model events are hooked only when CreateMesh produced a mesh. Otherwise
                // later edits and selection changes do not reach this view.
                if (MeshDataSeries != null)
                {
                    surfaceMeshVM.KeyboardRefocusRequestCallback = DataContext_KeyboardRefocusRequested;
                    surfaceMeshVM.MapViewModel.PropertyChanged += HandleMapViewModel_PropertyChanged;
                    surfaceMeshVM.MeshValueChanged += DataContext_OnMeshValueChanged;
                    surfaceMeshVM.SelectionInfoChanged += DataContext_OnSelectionInfoChanged;
                }
            }

            // Runs with or without a new view model, so the default camera's yaw reflects the new
            // map's quadrant.
            ApplyInitialCameraState();
        }

        private void ResetMeshDataSeries(SurfaceMeshGraphViewModel surfaceMeshVM)
        {
            // Clearing the series DataContext makes the explicit bindings and DataSeries below the
            // only source of its data.
            surfaceMeshRenderableSeries.DataContext = null;
            SetCollorPallete(surfaceMeshVM, surfaceMeshRenderableSeries);

            // The Source is the view model itself, so the bound path is resolved from it rather
            // than inherited from the visual tree.
            var binding = new Binding()
            {
                Mode = BindingMode.OneWay,
                Source = DataContext,
                Path = new PropertyPath("MapViewModel.MinValue"),
            };
            surfaceMeshRenderableSeries.SetBinding(SurfaceMeshRenderableSeries3D.MinimumProperty, binding);

            binding = new Binding()
            {
                Mode = BindingMode.OneWay,
                Source = DataContext,
                Path = new PropertyPath("MapViewModel.MaxValue"),
            };
            surfaceMeshRenderableSeries.SetBinding(SurfaceMeshRenderableSeries3D.MaximumProperty, binding);

            // A null result leaves the scatter series and its subscriptions untouched.
            surfaceMeshRenderableSeries.DataSeries = MeshDataSeries = DataContext.CreateMesh();

            if (MeshDataSeries != null)
            {
                // The old points are unsubscribed before replacement and the new ones subscribed
                // afterwards, so no handler stays on points that are no longer displayed.
                UnsubscribeIsSelectedEvents(ScatterPlotDataSeries);
                ScatterRenderableSeries3D.DataSeries = ScatterPlotDataSeries = MeshDataSeries.ToXyzDataSeries3D();
                SubscribeIsSelectedEvents(ScatterPlotDataSeries);

                // Rescales every axis to fit the rebuilt mesh.
                MeshDataSeries.InvalidateParentSurface(RangeMode.ZoomToFit);
                // Hands the map's current selection back to the view model with this view as the
                // first argument.
                surfaceMeshVM.OnSelectionInformationChanged(this, surfaceMeshVM.MapViewModel.CurrentSelection);
            }
        }

        private ICameraController Camera => sciChart.Camera;

        private void SetCollorPallete(SurfaceMeshGraphViewModel surfaceMeshVM, SurfaceMeshRenderableSeries3D surfaceMeshRenderableSeries)
        {
            // A disabled map always gets the disabled palette. Tune and Diff modes both get
            // NormalPallet, and every other display mode gets DiffPallet.
            if (!surfaceMeshVM.MapViewModel.IsEnabled)
            {
                surfaceMeshRenderableSeries.MeshColorPalette = DisabledPallet;
            }
            else if (surfaceMeshVM.MapViewModel.CurrentDisplayMode == Ixravo.PowerCal.ViewModels.Enums.CalibrationDisplayMode.Tune ||
                surfaceMeshVM.MapViewModel.CurrentDisplayMode == Ixravo.PowerCal.ViewModels.Enums.CalibrationDisplayMode.Diff)
            {
                surfaceMeshRenderableSeries.MeshColorPalette = NormalPallet;
            }
            else
            {
                surfaceMeshRenderableSeries.MeshColorPalette = DiffPallet;
            }
        }

        private void HandleMapViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to either axis's values or to the display mode rebuild the whole mesh,
            // because they can change its grid or its palette.
            if (e.PropertyName == nameof(MapTuneItemViewModel.YAxisValues))
            {
                DataReset();
            }
            else if (e.PropertyName == nameof(MapTuneItemViewModel.XAxisValues))
            {
                DataReset();
            }
            else if (e.PropertyName == nameof(BaseTuneItemViewModel.CurrentDisplayMode))
            {
                DataReset();
            }
            else if (e.PropertyName == nameof(BaseTuneItemViewModel.IsEnabled))
            {
                // Enabling or disabling only swaps the palette, with no rebuild.
                SetCollorPallete(this.DataContext, surfaceMeshRenderableSeries);
            }
        }

        private void HandleMapVM_DataReset(object sender, EventArgs e)
        {
            DataReset();
        }

        private void DataReset()
        {
            // Rebuilds only while a mesh and a view model both exist. Once a rebuild has left
            // MeshDataSeries null, later changes no longer rebuild.
            if (MeshDataSeries != null && DataContext != null)
            {
                ResetMeshDataSeries(DataContext);
            }
        }

        private void DataContext_OnSelectionInfoChanged(object sender, MeshSelectionChangedEventArgs e)
        {
            // Events that this view originated are skipped, so it does not reapply its own
            // selection.
            if (e == null || ReferenceEquals(e.Origin, this))
            {
                return;
            }

            var indexes = e.SelectionInformation.SelectedIndexes
                .Select(
                    index =>
                    {
                        // Maps a grid cell to a scatter index laid out column-major with ZSize
                        // points per column and rows flipped. For example, with ZSize 4, X=2 and
                        // Y=1, the index is 4-1-1+2*4 = 10.
                        var ret = MeshDataSeries.ZSize - index.Y - 1 + index.X * MeshDataSeries.ZSize;
                        return ret;
                    })
                .ToHashSet();

            // Every point index from 0 to XSize*ZSize-1 is considered. Points outside the
            // selection are deselected first, then the selected ones are selected.
            var maxSize = MeshDataSeries.XSize * MeshDataSeries.ZSize;

            var allIndexes = Enumerable.Range(0, maxSize).ToList();

            var targetUnselectIndexes = allIndexes.Except(indexes).ToList();
            ScatterPlotDataSeries.PerformSelection(false, targetUnselectIndexes);

            var targetSelectIndexes = indexes.ToList();
            ScatterPlotDataSeries.PerformSelection(true, targetSelectIndexes);
        }

        private void Grid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from bubbling further to ancestor elements.
            e.Handled = true;
        }

        private void DataContext_OnMeshValueChanged(object sender, MeshValueChangedEventArgs e)
        {
            var newValue = e.NewValue;
            var x = e.X;
            var z = e.Z;

            // The mesh is indexed as [z, x], and only the Y axis is rescaled for a single value
            // change.
            MeshDataSeries[z, x] = newValue;
            MeshDataSeries.InvalidateParentSurface(RangeMode.ZoomToFitY);

            // Same column-major layout as the selection mapping, but without the row flip, because
            // e.Z is used directly as a mesh index. For example, with ZSize 5, x=1 and z=2, the
            // index is 7.
            var pointIndex = z + x * MeshDataSeries.ZSize;

            // Reuses the point's existing W metadata, so its selection state and handler
            // subscription survive the update.
            ScatterPlotDataSeries.Update(pointIndex, MeshDataSeries.GetX(x), newValue, MeshDataSeries.GetZ(z), ScatterPlotDataSeries.WValues[pointIndex]);
        }

        private void SubscribeIsSelectedEvents(XyzDataSeries3D<double, double, double> dataSeries)
        {
            if (dataSeries == null)
            {
                return;
            }

            // Only SurfaceMeshMetaData entries are tracked, and a null series is a no-op. This
            // subscribe must stay paired with UnsubscribeIsSelectedEvents.
            foreach (var item in dataSeries.WValues.OfType<SurfaceMeshMetaData>())
            {
                item.PropertyChanged += MetaData_PropertyChanged;
            }
        }
        private void UnsubscribeIsSelectedEvents(XyzDataSeries3D<double, double, double> dataSeries)
        {
            if (dataSeries == null)
            {
                return;
            }

            foreach (var item in dataSeries.WValues.OfType<SurfaceMeshMetaData>())
            {
                item.PropertyChanged -= MetaData_PropertyChanged;
            }
        }
        /// <summary>
        /// Handler for the data context requesting a keyboard focus.
        /// </summary>
        /// <remarks>
        /// Callers must invoke this using `Dispatcher.BeginInvoke(...)` to allow for the mouse interaction
        /// to complete before requesting focus, or that mouse interaction will cancel out the focus request.
        /// </remarks>
        private void DataContext_KeyboardRefocusRequested()
        {
            // Acts only when the map has a non-empty selection, and focuses the cell at its
            // top-left anchor, with Y as the row and X as the column.
            if (MapView?.DataContext?.CurrentSelection?.SelectedIndexes?.Any() == true)
            {
                var grid = MapView.datagrid;
                if (grid != null)
                {
                    var anchor = MapView.DataContext.CurrentSelection.TopLeftAnchor;
                    var row = anchor.Y;
                    var column = anchor.X;

                    QueueFocusOnMapGridCell(grid, row, column);
                }
            }
        }

        private void MetaData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Mirrors a scatter point's IsSelected change onto the matching data-grid cell. Other
            // property changes are ignored.
            if (e.PropertyName == nameof(SurfaceMeshMetaData.IsSelected))
            {
                var grid = MapView?.datagrid;
                if (grid != null
                    && sender is SurfaceMeshMetaData metaData)
                {
                    var row = metaData.Z;
                    var column = metaData.X;

                    // In quadrant 4, grid rows count from the other end. For example, with 10
                    // rows, Z=0 maps to row 9.
                    if (DataContext.MapViewModel.Quadrant == 4)
                        row = DataContext.MapViewModel.Values.Rows.Count - 1 - metaData.Z;

                    if (metaData.IsSelected)
                    {
                        grid.SelectSingleCell(row, column);
                    }
                    else
                    {
                        grid.DeselectSingleCell(row, column);
                    }
                }
            }
        }

        private void QueueFocusOnMapGridCell(DataGrid grid, int row, int column)
        {
            Action focusAction = () => grid.FocusCell(row, column);;

            // Background priority runs after pending input work, which lets the mouse interaction
            // finish before focus moves.
            grid.Dispatcher.BeginInvoke(focusAction, DispatcherPriority.Background);
        }

        public Tuple<Vector3, Vector3> GetCameraState()
        {
            // The tuple itself is never null. Both items are null when no camera is attached.
            var position = Camera?.Position;
            var target = Camera?.Target;

            return new Tuple<Vector3, Vector3>(position, target);
        }

        public void SetCameraPosition(Tuple<Vector3, Vector3> value)
        {
            // The value is stored as well as applied, so later loads and context changes restore
            // it again.
            InitialCameraState = value;
            ApplyInitialCameraState();
        }

        void ApplyInitialCameraState()
        {
            // Does nothing until the named chart element exists.
            if (sciChart == null)
            {
                return;
            }

            Camera3D camera;
            if (InitialCameraState != null)
            {
                var position = InitialCameraState.Item1;
                var target = InitialCameraState.Item2;

                // A fresh camera replaces the chart's camera on every call. Zoom-to-fit is off
                // here, so it does not override the saved position.
                camera = new Camera3D()
                {
                    ZoomToFitOnAttach = false,
                    Position = position,
                    Target = target,
                    CameraId = "SavedInitialStateCamera",
                };
            }
            else
            {
                // The default camera zooms to fit at a pitch of 50. Its yaw is 270 for quadrant 1
                // and 0 otherwise, including when there is no view model.
                camera = new Camera3D()
                {
                    ZoomToFitOnAttach = true,
                    CameraId = "DefaultCamera",
                    OrbitalYaw = DataContext?.MapViewModel.Quadrant == 1 ? 270 : 0,
                    OrbitalPitch = 50,
                };
            }

            sciChart.Camera = camera;
        }

        private void SurfaceMeshGraphView_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyInitialCameraState();
        }

        private void SurfaceMeshGraphView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Capturing the camera on unload lets the next Loaded restore the same viewpoint.
            InitialCameraState = GetCameraState();
        }
    }
}
