/*
 * Turns a bound cell value into a heat-map brush by placing it between a minimum and a maximum and
 * blending across a low, mid and high color. Convert parses the value and bounds and stores them
 * on the instance. GetGradientBrush then maps them onto valueHeatmapColors, which the three color
 * setters keep in sync. Because the bounds live in properties, an unset bound keeps whatever an
 * earlier call stored.
 */
using PowerCal.UI.Controls.Extensions;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace PowerCal.UI.Controls.Converters
{
	public class HistogramHeatMapColorConverter : IMultiValueConverter
	{
		public HistogramHeatMapColorConverter()
		{
			// Entries 0, 1 and 2 hold the low, mid and high colors. They stay white until the
			// color setters replace them.
			valueHeatmapColors = new Color[] { Colors.White, Colors.White, Colors.White };
		}

		public double Value { get; private set; }
		private Color _highColor;

		public Color HighColor
		{
			get { return _highColor; }
			set
			{
				_highColor = value;
				valueHeatmapColors[2] = _highColor;
			}
		}
		private Color _midColor;

		public virtual Color MidColor
		{
			get { return _midColor; }
			set
			{
				_midColor = value;
				valueHeatmapColors[1] = _midColor;
			}
		}
		private Color _lowColor;

		public virtual Color LowColor
		{
			get { return _lowColor; }
			set
			{
				_lowColor = value;
				valueHeatmapColors[0] = _lowColor;
			}
		}

		public double MinValue { get; private set; }
		public double MaxValue { get; private set; }

		public Color[] valueHeatmapColors { get; private set; }

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The first value is read through its string form, so any value whose text parses as a
			// double is accepted. Unset or blank input yields no brush.
			if (values[0] != DependencyProperty.UnsetValue && !string.IsNullOrWhiteSpace(values[0].ToString()))
			{
				Value = double.Parse(values[0].ToString());
			}
			else
			{
				return null;
			}

			if (values[1] != DependencyProperty.UnsetValue)
			{
				MinValue = (double)values[1];
			}

			if (values[2] != DependencyProperty.UnsetValue)
			{
				MaxValue = (double)values[2];
			}

			// The fourth value acts as a switch: unless it is a true bool, no brush is returned,
			// even for a valid value.
			if (values[3] != DependencyProperty.UnsetValue && values[3] is bool && (bool)values[3])
			{
				var value = double.Parse(values[0].ToString());
				return GetGradientBrush(value, MinValue, MaxValue);
			}

			return null;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		private SolidColorBrush GetGradientBrush(double value, double minValue, double maxValue)
		{
			// Progress is clamped to 0..1, so value 75 between 0 and 100 gives 0.75. Equal bounds
			// with the value equal to them give 0/0, which is NaN and takes the low color.
			var progress = Math.Min(1.0, Math.Max(0.0, (value - minValue) / (maxValue - minValue)));

			if (Double.IsNaN(progress) || Double.IsInfinity(progress))
			{
				return new SolidColorBrush(valueHeatmapColors[0]);
			}

			// With three colors, progress 0.75 scales to 1.5, so colorA is the mid color and
			// colorB the high color.
			var colorA = valueHeatmapColors[(int)Math.Floor(progress * (valueHeatmapColors.Length - 1))];
			var colorB = valueHeatmapColors[(int)Math.Ceiling(progress * (valueHeatmapColors.Length - 1))];

			var linearGradientColorStep = 1.0 / (valueHeatmapColors.Length - 1);
			// Each step covers 0.5 of progress, so 0.75 % 0.5 = 0.25 gives a blend weight of 0.5.
			// At progress 1.0 both indices are 2, so both ends are the high color.
			var blendValue = (progress % linearGradientColorStep) / linearGradientColorStep;

			return new SolidColorBrush(colorA.Blend(colorB, blendValue));
		}
	}
}
