using Calibrations.CalibrationItems.Map;

using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Maps;

using PowerCal.UI.Controls.Maps.SurfaceMesh;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Numerics.CoordinateCalculators;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting3D;
using SciChart.Charting3D.Model;
using SciChart.Charting3D.Modifiers;
using SciChart.Charting3D.PaletteProviders;
using SciChart.Charting3D.Primitives;
using SciChart.Charting3D.RenderableSeries;
using SciChart.Charting3D.Visuals;
using SciChart.Charting3D.Visuals.Axes;
using SciChart.Core.Extensions;
using SciChart.Core.Framework;
using SciChart.Core.Model.DataSeries;
using SciChart.Core.Utility.Mouse;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

#pragma warning disable CS8632
#nullable enable
namespace PowerCal.UI.Controls.Maps.Modifiers {
	/// <summary>
	/// A surface mesh selection modifier.
	/// </summary>
	public class MultipleVertexSelectionModifier : ChartModifierBase3D {
		/// <summary>
		/// The explicit cast throws InvalidCastException if the base DataContext holds any other
		/// type; a null base value yields null.
		/// </summary>
		public SurfaceMeshGraphViewModel? DataContext {
			get {
				return (SurfaceMeshGraphViewModel?)base.DataContext;
			}
			set {

				base.DataContext = value;
			}
		}

		protected XyzDataSeries3D<double, double, double>? PointDataSeries { get; set; }
		protected ScatterRenderableSeries3D? Points { get; set; }
		protected SurfaceMeshRenderableSeries3D? Mesh { get; set; }
		/// <summary>
		/// Set on mouse down and cleared on mouse up; a null value means no drag is in progress,
		/// and mouse moves then leave the selection alone.
		/// </summary>
		protected (int XCoordinate, int ZCoordinate)? StartPointSelectionCoordinates { get; set; }
		protected ICoordinateCalculator<double>? XCoordinateCalculator { get; set; }
		protected ICoordinateCalculator<double>? YCoordinateCalculator { get; set; }
		protected ICoordinateCalculator<double>? ZCoordinateCalculator { get; set; }
		protected int MapXSize { get; set; }
		protected int MapYSize { get; set; }
		protected MapTuneItemViewModel? MapViewModel => DataContext?.MapViewModel;

		/// <inheritdoc />
		public override void OnModifierMouseDown(ModifierMouseArgs e) {
			base.OnModifierMouseDown(e);
			if (MatchesExecuteOn(e.MouseButtons, ExecuteOn) && MatchesExecuteWhen(e.Modifier, ExecuteWhen) && MapViewModel is not null) {
				// Capture keeps move and up events coming while the cursor is dragged outside the
				// surface.
				if (e.IsMaster) {
					ModifierSurface.CaptureMouse();
				}

				// These must all be assigned before GetSelectionCoordinates runs, because it
				// returns null if any of them is null.
				Points = ParentSurface.RenderableSeries.OfType<ScatterRenderableSeries3D>().FirstOrDefault();
				Mesh = ParentSurface.RenderableSeries.OfType<SurfaceMeshRenderableSeries3D>().FirstOrDefault();
				PointDataSeries = Points?.DataSeries as XyzDataSeries3D<double, double, double>;
				XCoordinateCalculator = ParentSurface.XAxis.GetCurrentCoordinateCalculator();
				YCoordinateCalculator = ParentSurface.YAxis.GetCurrentCoordinateCalculator();
				ZCoordinateCalculator = ParentSurface.ZAxis.GetCurrentCoordinateCalculator();
				// The grid sizes are taken once per gesture; the index-to-grid mapping uses
				// MapYSize as the row length.
				MapXSize = MapViewModel.XAxisValues.Count();
				MapYSize = MapViewModel.YAxisValues.Count();
				StartPointSelectionCoordinates = GetSelectionCoordinates();
			}
		}

		/// <inheritdoc />
		public override void OnModifierMouseMove(ModifierMouseArgs args) {
			base.OnModifierMouseMove(args);
			// Dragging is tracked only while the left button is held, whatever ExecuteOn is set
			// to.
			if (Mouse.LeftButton != MouseButtonState.Pressed || !MatchesExecuteWhen(args.Modifier, ExecuteWhen) || MapViewModel is null) {
				return;
			}

			var currentPointSelection = GetSelectionCoordinates();
			if (StartPointSelectionCoordinates is null || currentPointSelection is null) {
				return;
			}

			var (startPointX, startPointZ) = StartPointSelectionCoordinates.Value;
			var (endPointX, endPointZ) = currentPointSelection.Value;
			// Normalising the corners makes the selection independent of drag direction.
			var minX = Math.Min(startPointX, endPointX);
			var maxX = Math.Max(startPointX, endPointX);
			var minZ = Math.Min(startPointZ, endPointZ);
			var maxZ = Math.Max(startPointZ, endPointZ);

			UpdateSelection(minX, minZ, maxX, maxZ);
		}

		/// <inheritdoc />
		public override void OnModifierMouseUp(ModifierMouseArgs e) {
			base.OnModifierMouseUp(e);
			if (StartPointSelectionCoordinates is not null) {
				// Allow the parent view model to refocus the chart so keyboard input still works after using the mouse.
				DataContext?.OnKeyboardRefocusRequested();
			}

			// Per-gesture state is cleared so later moves without a fresh mouse down change
			// nothing.
			YCoordinateCalculator = null;
			XCoordinateCalculator = null;
			ZCoordinateCalculator = null;
			PointDataSeries = null;
			StartPointSelectionCoordinates = null;
			ModifierSurface.ReleaseMouseCapture();
		}

		/// <summary>
		/// Update the point data series to reflect the current selection.
		/// </summary>
		/// <param name="minX">The minimum X-index of the range being selected.</param>
		/// <param name="minZ">The minimum Z-index of the range being selected</param>
		/// <param name="maxX">The maximum X-index of the range being selected.</param>
		/// <param name="maxZ">The maximum Z-index of the range being selected.</param>
		void UpdateSelection(int minX, int minZ, int maxX, int maxZ) {
			if (PointDataSeries is null || MapViewModel is null) {
				return;
			}

			// Every vertex's flag is rewritten, so each move replaces the previous selection
			// rather than adding to it.
			for (var index = 0; index < PointDataSeries.WValues.Count; index++) {
				var (x, z) = GetXZCoordinates(index, MapYSize);
				// The range is half-open (min, max]. For example, start x 2 and end x 5 select x =
				// 3, 4 and 5, and equal corners select nothing.
				var selected = x > minX && x <= maxX && z > minZ && z <= maxZ;
				// Entries that are not SurfaceMeshMetaData are skipped.
				if (PointDataSeries.WValues[index] is SurfaceMeshMetaData mapItem) {
					mapItem.IsSelected = selected;
				}
			}
		}

		/// <summary>
		/// Get the translated coordinates of the selection.
		/// </summary>
		/// <returns>The x and z index of the mouse's current position as a tuple or <c>null</c> if the coordinates cannot be determined.</returns>
		/// <remarks>
		/// If the current position of the mouse cursor is directly above a vertex in the mesh, the index of that vertex will be determined and the indexes 
		/// of the mesh will be selected.
		/// 
		/// If the current position of the mouse cursor is above the mesh but not above a vertex, the vertex which has the shortest distance from the
		/// coordinates of the mouse cursor's position will be determined to be the point underneath the mouse cursor. The index of that point is then
		/// determined and the translated coordinates are calculated.
		/// 
		/// If the mouse cursor is outside the bounds of the mesh, the translated coordinates will be extrapolated from the mouse position. This means that the translated coordinates
		/// will parallel the next vertex inside whichever edge the mouse cursor is beyond.
		/// </remarks>
		(int X, int Z)? GetSelectionCoordinates() {
			(int X, int Z)? result = null;
			if (YCoordinateCalculator is not null && Points is not null && Mesh is not null && PointDataSeries is not null && MapViewModel is not null) {
				var mousePosition = Mouse.GetPosition(ModifierSurface as UIElement);
				var hitTestInfo = Points.HitTest(mousePosition);
				// Resolution order is a scatter vertex hit, then a mesh cell hit, then
				// extrapolation from the nearest edge vertex.
				if (hitTestInfo.IsHit) {
					// Hit-test vertex ids start one above the series index.
					result = GetXZCoordinates((int)hitTestInfo.VertexId - 1, MapYSize);
					return result;
				}

				var meshHitTestInfo = Mesh.HitTest(mousePosition);
				if (meshHitTestInfo.IsHit) {
					var indices = meshHitTestInfo.IjIndices;
					// A grid of n vertices has n-1 cells, so size - 2 - i mirrors a cell index.
					// For example, with MapYSize 10, ZIndex 0 becomes 8. Z is always mirrored; X
					// is mirrored only in quadrant 1.
					if (MapViewModel.Quadrant == 1) {
						result = (MapXSize - 2 - indices.XIndex, MapYSize - 2 - indices.ZIndex);
					} else {
						result = (indices.XIndex, MapYSize - 2 - indices.ZIndex);
					}
					return result;
				}

				result = ExtrapolateSelectionCoordinates();
			}

			return result;
		}

		/// <summary>
		/// Extrapolate the translated coordinates from the current position of the mouse cursor.
		/// </summary>
		/// <returns>The extrapolated x and z index of the mouse's current position as a tuple or <c>null</c> if the coordinates cannot be determined.</returns>
		/// <remarks>
		/// This method will find the point in the mesh which is closest to the mouse position. Then, it will make an estimation based on the translated coordinates of that
		/// point. If the mouse is closest to the vertex on the X-axis, the x coordinate of the estimated point will be changed by one index in whichever direction the mouse
		/// cursor points. The z coordinate of the estimated point will be unchanged in this case. Conversely, if the mouse is closest to a vertex on the Z-axis, the z coordinate
		/// of the estimated point will be changed by one index in whichever direction the mouse cursor points and the x coordinate will be unchanged.
		/// </remarks>
		(int XCoordinate, int ZCoordinate)? ExtrapolateSelectionCoordinates() {
			// X and Z are shifted by half the axis size to centre them in world space; Y is left
			// unshifted.
			Point getScreenPoint(double dataX, double dataY, double dataZ) {
				var x = (float)(XCoordinateCalculator!.GetCoordinate(dataX) - XCoordinateCalculator.Size / 2.0);
				var y = (float)YCoordinateCalculator!.GetCoordinate(dataY);
				var z = (float)(ZCoordinateCalculator!.GetCoordinate(dataZ) - ZCoordinateCalculator.Size / 2.0);
				var world = new Vector3(x, y, z);
				return ParentSurface.Camera.WorldToScreenSpace(world);
			}
			(int X, int Z)? result = null;
			if (YCoordinateCalculator is not null && PointDataSeries is not null && MapViewModel is not null) {
				var mousePosition = Mouse.GetPosition(ModifierSurface as UIElement);
				// Mouse Y is flipped to count from the bottom edge so it can be compared with the
				// projected points.
				mousePosition.Y = ModifierSurface.ActualHeight - mousePosition.Y;
				var pointsSize = PointDataSeries.XValues?.Count ?? 0;
				var nearestPoint = double.PositiveInfinity;
				var nearestPointIndex = -1;
				for (var index = 0; index < pointsSize; index++) {
					var (x, z) = GetXZCoordinates(index, MapYSize);
					// Only vertices on the outer edge of the grid are candidates, since this path
					// serves a cursor outside the mesh.
					if (x == 0 || x == MapXSize - 1 || z == 0 || z == MapYSize - 1) {
						var result2 = getScreenPoint(PointDataSeries.XValues[index], PointDataSeries.YValues[index], PointDataSeries.ZValues[index]);
						var distance = (mousePosition - result2).Length;
						// Using <= means ties go to the later index.
						if (distance <= nearestPoint) {
							nearestPoint = distance;
							nearestPointIndex = index;
						}
					}
				}

				var (xTranslatedCoordinate, zTranslatedCoordinate) = GetXZCoordinates(nearestPointIndex, MapYSize);
				var xDataCoordinate = PointDataSeries.XValues[nearestPointIndex];
				var yDataCoordinate = PointDataSeries.YValues[nearestPointIndex];
				var zDataCoordinate = PointDataSeries.ZValues[nearestPointIndex];
				// Each probe offset is 1% of the data range, with a floor of 1e-9 so that a
				// zero-width range still gives two distinct probes. For example, an X range of
				// 0..2000 gives 20.
				var indexDelta = Math.Max(PointDataSeries.XRange.Diff / 100, 1e-9);
				var zIndexDelta = Math.Max(PointDataSeries.ZRange.Diff / 100, 1e-9);
				var xBasePoint = getScreenPoint(xDataCoordinate - indexDelta, yDataCoordinate, zDataCoordinate);
				var xMaxBasePoint = getScreenPoint(xDataCoordinate + indexDelta, yDataCoordinate, zDataCoordinate);
				var zBasePoint = getScreenPoint(xDataCoordinate, yDataCoordinate, zDataCoordinate - zIndexDelta);
				var zMaxBasePoint = getScreenPoint(xDataCoordinate, yDataCoordinate, zDataCoordinate + zIndexDelta);

				// If the cursor is nearer the minus-side probe, the index is lowered by one so the
				// half-open range still includes the edge vertex. For example, edge x 0 becomes
				// -1, and 0 > -1 holds.
				var xMinSelected = (mousePosition - xBasePoint).Length < (mousePosition - xMaxBasePoint).Length;
				var zMinSelected = (mousePosition - zBasePoint).Length < (mousePosition - zMaxBasePoint).Length;
				var xModifier = xMinSelected ? -1 : 0;
				var zModifier = zMinSelected ? -1 : 0;
				result = (xTranslatedCoordinate + xModifier, zTranslatedCoordinate + zModifier);
			}

			return result;
		}

		/// <summary>
		/// Computes the X-coordinate and Z-coordinate for the given vertex within the mesh.
		/// </summary>
		/// <param name="vertexIndex">The index of the vertex.</param>
		/// <param name="mapYSize">The size of the mesh on the Y-axis.</param>
		/// <returns>A tuple consisting of the calculated X-coordinate and Z-coordinate.</returns>
		static (int XCoordinate, int ZCoordinate) GetXZCoordinates(int vertexIndex, int mapYSize) {
			// Vertices are laid out x-major with mapYSize entries per x. For example, with
			// mapYSize 4, vertex 9 maps to (2, 1). A mapYSize of 0 throws DivideByZeroException.
			var xCoordinate = vertexIndex / mapYSize;
			var zCoordinate = vertexIndex % mapYSize;
			return (xCoordinate, zCoordinate);
		}
	}
}
#nullable restore
#pragma warning restore CS8632
