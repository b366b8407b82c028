/*
 * Computes a calibration cell's background brush from its value, the range of values in view and
 * the display mode. Tune blends along a caller-supplied gradient of any length, and Fixed uses one
 * color. The two difference modes shade from white toward a positive or negative color in
 * proportion to the value's share of the largest change. The arrays are kept by reference, so a
 * caller's later edits to them show up in new brushes.
 */
using PowerCal.UI.Controls.Extensions;
using Ixravo.PowerCal.ViewModels.Enums;
using System;
using System.Windows.Media;

namespace PowerCal.UI.Controls.DataGridHelpers
{
	internal class CellColorHelper
	{
		private readonly Color[] colorGradients;
		private readonly Color[] diffHeatmapColors;
		private readonly Color[] fixedColors;

		internal CellColorHelper(Color[] colorGradients, Color[] diffHeatMapColors, Color[] fixedColors)
		{
			this.colorGradients = colorGradients;
			diffHeatmapColors = diffHeatMapColors;
			this.fixedColors = fixedColors;
		}

		internal SolidColorBrush ComputeColor(double value, double minValue, double maxValue, CalibrationDisplayMode displayMode)
		{
			// Any mode not listed here throws NotSupportedException.
			switch (displayMode)
			{
				case CalibrationDisplayMode.Tune:
					return GetGradientBrush(value, minValue, maxValue);
				case CalibrationDisplayMode.Fixed:
					return new SolidColorBrush(fixedColors[0]);
				case CalibrationDisplayMode.Diff:
				case CalibrationDisplayMode.PercentageChanged:
					return GetDiffBrush(value, minValue, maxValue);
				default:
					throw new NotSupportedException();
			}
		}

		private SolidColorBrush GetGradientBrush(double value, double minValue, double maxValue)
		{
			// This uses the same interpolation as the histogram converter. With five colors,
			// progress 0.6 scales to 2.4, so entries 2 and 3 are blended with weight (0.6 % 0.25)
			// / 0.25, about 0.4.
			var progress = Math.Min(1.0, Math.Max(0.0, (value - minValue) / (maxValue - minValue)));

			if (Double.IsNaN(progress) || Double.IsInfinity(progress))
			{
				return new SolidColorBrush(colorGradients[0]);
			}

			var colorA = colorGradients[(int)Math.Floor(progress * (colorGradients.Length - 1))];
			var colorB = colorGradients[(int)Math.Ceiling(progress * (colorGradients.Length - 1))];

			var linearGradientColorStep = 1.0 / (colorGradients.Length - 1);
			var blendValue = (progress % linearGradientColorStep) / linearGradientColorStep;

			return new SolidColorBrush(colorA.Blend(colorB, blendValue));
		}

		private SolidColorBrush GetDiffBrush(double value, double minValue, double maxValue)
		{
			// Zero takes entry 1. Positive values scale against maxValue and negative ones against
			// minValue: value 5 with maxValue 10 blends white toward entry 2 with weight 0.5.
			if (value == 0)
			{
				return new SolidColorBrush(diffHeatmapColors[1]);
			}

			if (value > 0)
			{
				// A positive value with a zero maximum would divide by zero, so it returns entry 0
				// instead.
				if (maxValue == 0)
				{
					return new SolidColorBrush(diffHeatmapColors[0]);
				}

				return new SolidColorBrush(Colors.White.Blend(diffHeatmapColors[2], Math.Abs(value / maxValue)));
			}

			// in this case, minvalue WILL be negative (if we are here)
			if (minValue == 0)
			{
				// This guards the division below the same way, also returning entry 0.
				return new SolidColorBrush(diffHeatmapColors[0]);
			}

			return new SolidColorBrush(Colors.White.Blend(diffHeatmapColors[0], Math.Abs(value / minValue)));
		}
	}
}
