/*
 * Supplies two WPF converters for map cells: one picks a cell brush from a tune value and the
 * current value range, the other scales a Thickness side by side. The color converter reads the
 * cell view model, display mode, minimum and maximum from its bindings. It picks which of the
 * cell's values to color by mode and hands them to a CellColorHelper built once from its
 * configured colors. The margin converter multiplies each side of a Thickness by factors parsed
 * from a mask string.
 */
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Enums;
using PowerCal.UI.Controls.DataGridHelpers;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace PowerCal.UI.Controls.Maps.Converters
{
    public class HeatMappedColorConverter : IMultiValueConverter
    {
        /// <summary>
        /// Default color of a cell
        /// </summary>
        public Color LowColor { get; set; }

        public Color MidColor { get; set; }

        public Color HighColor { get; set; }

        public Color HighDiffColor { get; set; }

        public Color MidDiffColor { get; set; }

        public Color LowDiffColor { get; set; }

        /// <summary>
        /// Color of red value ( = fixed)
        /// </summary>
        public Color FixedColor { get; set; }

        /// <summary>
        /// Brush to be applied if no DataContext is available
        /// </summary>
        public SolidColorBrush DefaultColorBrush { get; set; }
        /// <summary>
        /// Current value
        /// </summary>
        public double Value { get; private set; }
        /// <summary>
        /// Minimum value
        /// </summary>
        public double MinValue { get; private set; }
        /// <summary>
        /// Maximum value
        /// </summary>
        public double MaxValue { get; private set; }
        /// <summary>
        /// Display mode of parameter tree and cell values
        /// </summary>
        public CalibrationDisplayMode DisplayMode { get; private set; }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // The helper is built lazily on the first conversion, so colors set from XAML are
                // in place by then; colors changed afterwards are ignored because their values
                // were copied into the arrays once.
                if (ColorHelper == null)
                {
                    SetUpColorHelper();
                }

                // The values arrive in order as the cell view model, display mode, range minimum
                // and range maximum; anything other than a TuneItemValueViewModel in the first
                // slot yields the default brush.
                var ctx = values[0] as TuneItemValueViewModel;
                if (ctx != null)
                {
                    var displaymode = (CalibrationDisplayMode)values[1];
                    var currentMinValue = (double)values[2];
                    var currentMaxValue = (double)values[3];
                    DisplayMode = displaymode;
                    MinValue = currentMinValue;
                    MaxValue = currentMaxValue;
                    // Fixed, Diff and PercentageChanged each color by their own value; every other
                    // mode colors by the current value.
                    switch (DisplayMode)
                    {
                        case CalibrationDisplayMode.Fixed:
                            Value = ctx.FixedValue;
                            break;
                        case CalibrationDisplayMode.Diff:
                            Value = ctx.DiffValue;
                            break;
                        case CalibrationDisplayMode.PercentageChanged:
                            Value = ctx.PercentageChangedValue;
                            break;
                        default:
                            Value = ctx.CurrentValue;
                            break;
                    }
                    return ColorHelper.ComputeColor(Value, MinValue, MaxValue, displaymode);
                }
                else
                {
                    return DefaultColorBrush;
                }
            }
            catch (Exception)
            {
                return DefaultColorBrush;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The value colors and the diff colors are each ordered low, mid, high; the single fixed
        /// color is passed as a one-element array.
        /// </summary>
        private void SetUpColorHelper()
        {
            ValueHeatmapColors = new Color[] { LowColor, MidColor, HighColor };
            DiffHeatmapColors = new Color[] { LowDiffColor, MidDiffColor, HighDiffColor };
            FixedColors = new Color[] { FixedColor };
            ColorHelper = new CellColorHelper(ValueHeatmapColors, DiffHeatmapColors, FixedColors);
        }

        private Color[] ValueHeatmapColors;
        private Color[] DiffHeatmapColors;
        private Color[] FixedColors;
        private CellColorHelper ColorHelper;
    }

    /// <summary>
    /// Multiplies a thickness value by 4 values from the mask attribute
    /// This is useful when you want to scale margins with a different ratio on each side,
    /// such as in the text box
    /// </summary>
    public class MaskedMarginConverter : IValueConverter
    {
        public string Mask
        {
            set
            {
                var mask = value.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(t => double.Parse(t, CultureInfo.InvariantCulture)).ToArray();
                // One factor applies to all four sides. Two factors apply as horizontal then
                // vertical, so "2,0.5" scales left and right by 2 and top and bottom by 0.5.
                // Otherwise the first four are used as left, top, right, bottom.
                if (mask.Length == 1)
                {
                    MaskValues = new double[] { mask[0], mask[0], mask[0], mask[0] };
                }
                else if (mask.Length == 2)
                {
                    MaskValues = new double[] { mask[0], mask[1], mask[0], mask[1] };
                }
                else
                {
                    MaskValues = new double[] { mask[0], mask[1], mask[2], mask[3] };
                }
            }
        }

        /// <summary>
        /// Until Mask is set every factor is one, so the thickness passes through unchanged.
        /// </summary>
        private double[] MaskValues = new double[] { 1, 1, 1, 1 };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Thickness is a struct, so scaling the unboxed copy leaves the bound source value
            // untouched.
            var result = (Thickness)value;
            result.Left *= MaskValues[0];
            result.Top *= MaskValues[1];
            result.Right *= MaskValues[2];
            result.Bottom *= MaskValues[3];
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

}
