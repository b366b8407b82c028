/*
 * Lets the user drag vertices of the first ScatterRenderableSeries3D up and down to change map
 * values while the map view model is in Tune display mode. Mouse down hit-tests that series and,
 * on a hit, caches the axis coordinate calculators, stops Y auto-ranging, sizes the beyond-limit
 * step and opens a transaction on the map view model. Each move projects the value axis at the
 * vertex's X/Z position onto the screen, takes the mouse's position along it as the new value,
 * writes it with UpdateValueAt and shifts every other selected point by the same amount. Mouse up
 * closes the transaction and releases the mouse capture.
 */
using PowerCal.UI.Controls.Maps.SurfaceMesh;

using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.Maps;

using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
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
using SciChart.Core.Extensions;
using SciChart.Core.Framework;
using SciChart.Core.Utility.Mouse;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace PowerCal.UI.Controls.Maps.Modifiers {
	/// <summary>
	/// A modifier that allows one or more points to be dragged on the mesh's Y-axis when the mouse button is pressed.
	/// </summary>
	public class VertexPointDragModifier : ChartModifierBase3D {
		#region Private Fields

		DispatcherTimer DragTimer { get; } = new DispatcherTimer() { Interval = DragTimerInterval };
		static readonly TimeSpan DragTimerInterval = TimeSpan.FromMilliseconds(60);

		IRenderableSeries3D? RendableSeries { get; set; }
		HitTestInfo3D StartPointHitTestInfo3D { get; set; }

		/// <summary>
		/// Set only when mouse down hits a vertex; the move handler dereferences X and Z with ! and
		/// runs only after such a hit.
		/// </summary>
		ICoordinateCalculator<double>? XCoordinateCalculator;
		ICoordinateCalculator<double>? YCoordinateCalculator;
		ICoordinateCalculator<double>? ZCoordinateCalculator;

		/// <summary>
		/// Also used as the relative error limit when correcting the projected value during a move.
		/// </summary>
		private const double MinimumBeyondLimitIncrement = 0.01;
		private const double BeyondLimitIncrementRangePercentage = 0.001;
		private const double BeyondLimitDragThreshold = 1.05;

		/// <summary>
		/// BeyondLimitIncrement is the step added per move event while dragging past the visible
		/// range; BeyondLimitDelta accumulates those steps and returns to 0 once the value is back
		/// within range.
		/// </summary>
		double BeyondLimitIncrement;
		double BeyondLimitDelta;
		#endregion

		public override void OnAttached() {
			base.OnAttached();
		}

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
			base.OnPreviewMouseDown(e);
		}

		/// <inheritdoc />
		public override void OnModifierMouseDown(ModifierMouseArgs e) {
			base.OnModifierMouseDown(e);
			if (DataContext is SurfaceMeshGraphViewModel vm && vm.MapViewModel.CurrentDisplayMode == CalibrationDisplayMode.Tune && MatchesExecuteOn(e.MouseButtons, ExecuteOn) && MatchesExecuteWhen(e.Modifier, ExecuteWhen)) {
				if (e.IsMaster) {
					ModifierSurface.CaptureMouse();
				}

				RendableSeries = ParentSurface.RenderableSeries.FirstOrDefault(x => x.GetType() == typeof(ScatterRenderableSeries3D));
				StartPointHitTestInfo3D = RendableSeries.HitTest(e.MousePoint);
				if (StartPointHitTestInfo3D.IsHit) {
					// the point being modified is hit, stash the necessary realworld values to calucate where the mouse hits the Y-axis plane.
					XCoordinateCalculator = ParentSurface.XAxis.GetCurrentCoordinateCalculator();
					YCoordinateCalculator = ParentSurface.YAxis.GetCurrentCoordinateCalculator();
					ZCoordinateCalculator = ParentSurface.ZAxis.GetCurrentCoordinateCalculator();
					// Keeps the visible Y range fixed while values change under the cursor;
					// auto-ranging is switched back to Always when a move arrives with the left
					// button released.
					ParentSurface.YAxis.AutoRange = AutoRange.Never;
					// Example: MinValue 0 and MaxValue 200 give 0.2 per step, while a range of 5
					// gives 0.005, which is raised to the 0.01 floor below.
					BeyondLimitIncrement = (vm.MapViewModel.MaxValue - vm.MapViewModel.MinValue) * BeyondLimitIncrementRangePercentage;
					vm.MapViewModel.StartTransaction();
					BeyondLimitIncrement = Math.Max(BeyondLimitIncrement, MinimumBeyondLimitIncrement);
					BeyondLimitDelta = 0;
				}
			}
		}

		/// <inheritdoc />
		public override void OnModifierMouseMove(ModifierMouseArgs args) {
			if (DataContext is SurfaceMeshGraphViewModel vm && vm.MapViewModel.CurrentDisplayMode == CalibrationDisplayMode.Tune) {
				// The drag ends here rather than in mouse up: the axis is reset to the map's full
				// MinValue..MaxValue range.
				if (Mouse.LeftButton != MouseButtonState.Pressed) {
					ParentSurface.YAxis.VisibleRange.SetMinMax(vm.MapViewModel.MinValue, vm.MapViewModel.MaxValue);
					ParentSurface.YAxis.AutoRange = AutoRange.Always;
					return;
				}

				base.OnModifierMouseMove(args);
				if (StartPointHitTestInfo3D.IsHit) {
					// start the drag.
					// calculate where the mouse is in terms of the axis line the start-point is on in the real-world
					var vertexID = (int)StartPointHitTestInfo3D.VertexId - 1; // because GraphTextures define no vertex ID for the first index

					// Fetched again on every move because SetMinMax calls below change the visible
					// range that the calculator maps.
					YCoordinateCalculator = ParentSurface.YAxis.GetCurrentCoordinateCalculator();
					if (YCoordinateCalculator is not null) {
						if (RendableSeries is ScatterRenderableSeries3D scatterSeries) {
							if (scatterSeries.DataSeries is XyzDataSeries3D<double, double, double> dragPointDataSeries) {

								// the screen coords of the start of the axis line the start-point is on.
								var y0Point = (float)YCoordinateCalculator.GetCoordinate(vm.MapViewModel.MinValue);
								// the screen coords of the end of the axis line the start-point is on.
								var y1Point = (float)YCoordinateCalculator.GetCoordinate(vm.MapViewModel.MaxValue) + float.Epsilon;
								// the real-world length of the axis line.
								// We add epsilon to prevent DivideByZero exceptions.
								double dataValueRange = (vm.MapViewModel.MaxValue - vm.MapViewModel.MinValue) + double.Epsilon;

								// calculate screen axis mouse Y pos where the start-point is fixed on the XZ screen plane.
								var mousePoint = Mouse.GetPosition(ModifierSurface as UIElement);
								// Measured from the bottom edge so it matches the points returned
								// by WorldToScreenSpace that it is compared with.
								mousePoint.Y = ModifierSurface.ActualHeight - mousePoint.Y;

								double visibleMax = YCoordinateCalculator.VisibleMax;
								double visibleMin = YCoordinateCalculator.VisibleMin;

								double heightChange = 0;

								if (dragPointDataSeries.WValues[vertexID] is SurfaceMeshMetaData changedPoint) {
									// Only a selected vertex can be dragged; if the hit vertex is
									// not selected, heightChange stays 0 and nothing changes.
									if (changedPoint.IsSelected) {
										var zcoordinate = changedPoint.Z;
										// Quadrant 4 stores rows in reverse: with RowCount 10, a
										// point at Z 2 maps to row 7.
										if (vm.MapViewModel.Quadrant == 4) {
											zcoordinate = vm.RowCount - 1 - changedPoint.Z;
										}

										if (vm.MapViewModel.Values.Rows[zcoordinate][changedPoint.X] is MapValueViewModel changedDataViewModel) {
											var pointYScreenPos = (float)YCoordinateCalculator.GetCoordinate(changedDataViewModel.DisplayValue);

											var x = (float)(XCoordinateCalculator!.GetCoordinate(dragPointDataSeries.XValues[vertexID]) - XCoordinateCalculator.Size / 2.0); // Needs to subtract half of the Point width in order to make the Point center under the cursor
											var z = (float)(ZCoordinateCalculator!.GetCoordinate(dragPointDataSeries.ZValues[vertexID]) - ZCoordinateCalculator.Size / 2.0);
											// Projects the axis minimum, the axis maximum and the
											// point's current value at the vertex's X/Z;
											// onScreenHeightVector is the screen direction and
											// length of the whole value axis.
											var vector3Point = new Vector3(x, y0Point, z);
											var point0Range = this.ParentSurface.Camera.WorldToScreenSpace(vector3Point);
											var vector3Point1 = new Vector3(x, y1Point, z);
											var point1Range = this.ParentSurface.Camera.WorldToScreenSpace(vector3Point1);
											var vector3PointValue = new Vector3(x, pointYScreenPos, z);
											var midPointValue = this.ParentSurface.Camera.WorldToScreenSpace(vector3PointValue);
											var onScreenHeightVector = point1Range - point0Range;

											// Linear mapping from screen length to data: with a
											// data range of 100 over 200 px, a length of 50 px
											// gives MinValue + 25.
											double calculateDataValueFromHeight(double height) {
												double absoluteHeightValue = dataValueRange * (height / onScreenHeightVector.Length);
												return absoluteHeightValue + vm.MapViewModel.MinValue;
											}
											var yAxisPointOnScreen = onScreenHeightVector / onScreenHeightVector.Length;
											// Subtracting two Points gives a Vector, and Vector *
											// Vector is the dot product, so this is the mouse's
											// distance along the projected axis line.
											var onePixelValue = calculateDataValueFromHeight((mousePoint - point0Range) * yAxisPointOnScreen);

											// Runs the point's own value through the same
											// projection; if the recovered value differs from the
											// real one by more than 1% of it, the difference is
											// added as a correction. A value of 0 is divided as 1
											// to avoid division by zero.
											var midPoint = (midPointValue - point0Range);
											double midPointAbsoluteHeightValue = calculateDataValueFromHeight(midPoint.Length);
											var absolutePointValue = changedDataViewModel.DisplayValue - midPointAbsoluteHeightValue;
											var selectedPointValue = changedDataViewModel.DisplayValue == 0 ? 1 : changedDataViewModel.DisplayValue;
											if (Math.Abs(absolutePointValue / selectedPointValue) > MinimumBeyondLimitIncrement) {
												onePixelValue += absolutePointValue;
											}

											// Example with visible range 0..100: threshold is 105,
											// so a mouse value of 103 holds the current value,
											// while 110 sets the value to 100 + BeyondLimitDelta
											// and grows that delta by one step on every move.
											var threshold = (visibleMax - visibleMin) * BeyondLimitDragThreshold;
											if (onePixelValue > visibleMax) {
												if (onePixelValue > visibleMin + threshold) {
													BeyondLimitDelta += BeyondLimitIncrement;
													onePixelValue = visibleMax + BeyondLimitDelta;
												} else {
													onePixelValue = changedDataViewModel.DisplayValue;
												}
											} else if (onePixelValue < visibleMax - threshold) {
												if (onePixelValue < visibleMin * BeyondLimitDragThreshold) {
													BeyondLimitDelta -= BeyondLimitIncrement;
													onePixelValue = visibleMin + BeyondLimitDelta;
												} else {
													onePixelValue = changedDataViewModel.DisplayValue;
												}
											} else {
												// Ignores changes under 0.002% of the value: at 500,
												// moves smaller than 0.01 keep the value unchanged.
												if (Math.Abs((onePixelValue - changedDataViewModel.DisplayValue) / selectedPointValue) < 0.00002) {
													onePixelValue = changedDataViewModel.DisplayValue;
												}

												BeyondLimitDelta = 0;
											}

											// Signed difference between the new and the old value;
											// it drives the other selected points below.
											heightChange = onePixelValue < changedDataViewModel.DisplayValue ? -(changedDataViewModel.DisplayValue - onePixelValue) : onePixelValue - changedDataViewModel.DisplayValue;
											vm.MapViewModel.UpdateValueAt(zcoordinate, changedPoint.X, onePixelValue);
											// The value is read back from the view model, not
											// taken from onePixelValue, so the axis range follows
											// the value actually stored.
											var newValue = (vm.MapViewModel.Values.Rows[zcoordinate][changedPoint.X] as MapValueViewModel)!.DisplayValue;
											if (newValue < visibleMin) {
												ParentSurface.YAxis.VisibleRange.SetMinMax(newValue, visibleMax);
											} else if (newValue > visibleMax) {
												ParentSurface.YAxis.VisibleRange.SetMinMax(visibleMin, newValue);
											}
										}
									}
								}

								// In case there were multiple points selected, change the height of each other selected point.
								if (heightChange != 0.0) {
									for (int index = 0; index < dragPointDataSeries.WValues.Count; index++) {
										// Compares metadata objects to skip the dragged vertex,
										// which has already been updated.
										if (dragPointDataSeries.WValues[index] != dragPointDataSeries.WValues[vertexID]) {
											if (dragPointDataSeries.WValues[index] is SurfaceMeshMetaData point) {
												if (point.IsSelected) {
													var zcoordinate = point.Z;
													if (vm.MapViewModel.Quadrant == 4) {
														zcoordinate = vm.RowCount - 1 - point.Z;
													}

													if (vm.MapViewModel.Values.Rows[zcoordinate][point.X] is MapValueViewModel changedDataViewModel) {
														vm.MapViewModel.UpdateValueAt(zcoordinate, point.X, heightChange + changedDataViewModel.DisplayValue);
														var newValue = (vm.MapViewModel.Values.Rows[zcoordinate][point.X] as MapValueViewModel)!.DisplayValue;
														// Each widening starts from the bounds read before
														// this move, so when several points leave the range,
														// the last point written sets it.
														if (newValue < visibleMin) {
															ParentSurface.YAxis.VisibleRange.SetMinMax(newValue, visibleMax);
														} else if (newValue > visibleMax) {
															ParentSurface.YAxis.VisibleRange.SetMinMax(visibleMin, newValue);
														}
													}
												}
											}
										}
									}
								}


							}
						}
					}
				}
			}
		}

		/// <inheritdoc />
		public override void OnModifierMouseUp(ModifierMouseArgs e) {
			if (DataContext is SurfaceMeshGraphViewModel vm && vm.MapViewModel.CurrentDisplayMode == CalibrationDisplayMode.Tune) {
				// Closes the transaction opened in mouse down, so all value changes from one drag
				// form one transaction.
				vm.MapViewModel.EndTransaction();
				YCoordinateCalculator = null;
				XCoordinateCalculator = null;
				ZCoordinateCalculator = null;
				RendableSeries = null;
				this.ModifierSurface.ReleaseMouseCapture();
			}
			base.OnModifierMouseUp(e);
		}


	}
}
