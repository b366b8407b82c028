using PowerCal.UI.Controls.Maps.SurfaceMesh;

using Ixravo.PowerCal.ViewModels;

using SciChart.Charting3D.Modifiers;
using SciChart.Charting3D.PaletteProviders;
using SciChart.Charting3D.RenderableSeries;
using SciChart.Charting3D.Visuals;
using SciChart.Core.Framework;
using SciChart.Core.Utility.Mouse;

using System;
using System.Linq;
using System.Windows;

namespace PowerCal.UI.Controls.Maps.Modifiers {
	/// <summary>
	/// A modifier that allows a single point to be selected if it is clicked on.
	/// </summary>
	public class SingleVertexSelectionModifier : ChartModifierBase3D {
		#region Private Fields

		/// <summary>
		/// Holds the hit from mouse down, to be compared with the hit on mouse up.
		/// </summary>
		HitTestInfo3D StartPointHitTestInfo3D { get; set; }
		IRenderableSeries3D? RendableSeries { get; set; }

		Point StartPoint { get; set; }
		#endregion

		/// <inheritdoc />
		public override void OnModifierMouseDown(ModifierMouseArgs e) {
			base.OnModifierMouseDown(e);
			// The press position is recorded on every press, even when ExecuteOn does not match.
			StartPoint = e.MousePoint;
			if (MatchesExecuteOn(e.MouseButtons, ExecuteOn) && MatchesExecuteWhen(e.Modifier, ExecuteWhen)) {
				// The exact type match excludes subclasses of ScatterRenderableSeries3D.
				RendableSeries = ParentSurface.RenderableSeries.FirstOrDefault(x => x.GetType() == typeof(ScatterRenderableSeries3D));
				var hitTestInfo = RendableSeries.HitTest(e.MousePoint);
				if (hitTestInfo.IsHit) {
					//Stash the point which was hit so we can compare it in OnModifierMouseUp
					StartPointHitTestInfo3D = hitTestInfo;
				}
			}
		}

		/// <inheritdoc />
		public override void OnModifierMouseUp(ModifierMouseArgs e) {
			base.OnModifierMouseUp(e);
			// Only a click whose release point equals the press point exactly counts, so any drag,
			// such as a camera rotation, cancels it.
			if (MatchesExecuteOn(e.MouseButtons, ExecuteOn) && MatchesExecuteWhen(e.Modifier, ExecuteWhen) && StartPoint.Equals(e.MousePoint)) {
				var hitTestInfo = RendableSeries!.HitTest(e.MousePoint);
				// The press and the release must hit the same vertex.
				if (hitTestInfo.IsHit && hitTestInfo.Equals(StartPointHitTestInfo3D)) {
					var vertexID = (int)StartPointHitTestInfo3D.VertexId - 1; // because GraphTextures define no vertex ID for the first index 
					if (RendableSeries is ScatterRenderableSeries3D scatterSeries) {
						if (scatterSeries.DataSeries is SciChart.Charting3D.Model.XyzDataSeries3D<double, double, double> dataSeries) {
							// Clearing first leaves exactly one vertex selected.
							dataSeries.PerformSelection(false, null); //Clear the current selection
							if (dataSeries.WValues[vertexID] is SurfaceMeshMetaData selectedPoint) {
								selectedPoint.IsSelected = true;
								(DataContext as SurfaceMeshGraphViewModel)?.OnKeyboardRefocusRequested();
							}
						}
					}
				}
			}
		}
	}
}
