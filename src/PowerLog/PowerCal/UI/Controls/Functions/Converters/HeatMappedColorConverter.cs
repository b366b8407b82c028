/*
 * Turns a cell's number into a heat-map color by way of CellColorHelper. It expects four bindings
 * in order: the value as a double, a CalibrationDisplayMode, the minimum as a double and the
 * maximum as a double. Any mismatch in type, or any exception, yields DefaultColorBrush instead.
 * The helper is built lazily on the first Convert from the color properties, so those properties
 * must be set before the first conversion. Later changes to them do not reach the cached helper.
 */
using PowerCal.UI.Controls.DataGridHelpers;
using PowerCal.UI.Controls.Functions.ViewModels;
using Ixravo.PowerCal.ViewModels.Enums;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace PowerCal.UI.Controls.Functions.Converters
{
    public class HeatMappedColorConverter : IMultiValueConverter
    {
        #region Properties

        /// <summary>
        /// Color arrays ordered low, mid, high (fixed has one entry) that are handed to
        /// CellColorHelper; they are filled only by SetUpColorHelper.
        /// </summary>
        Color[] ValueHeatmapColors;
        Color[] DiffHeatmapColors;
        Color[] FixedColors;
        private CellColorHelper ColorHelper;
        public Color LowColor { get; set; }
        public Color MidColor { get; set; }
        public Color HighColor { get; set; }
        public Color HighDiffColor { get; set; }
        public Color MidDiffColor { get; set; }
        public Color LowDiffColor { get; set; }
        public Color FixedColor { get; set; }

        public SolidColorBrush DefaultColorBrush { get; set; }
        #region Events
        /// <summary>
        /// Value, MinValue, MaxValue and DisplayMode record the last complete input set passed to
        /// Convert and are overwritten on each successful call.
        /// </summary>
        public double Value { get; private set; }
        public double MinValue { get; private set; }
        public double MaxValue { get; private set; }
        public CalibrationDisplayMode DisplayMode { get; private set; }
        #endregion
        #endregion
        #region Implementation
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (ColorHelper == null) SetUpColorHelper();

                if (values[0] is double)
                {
                    var value = (double)values[0];
                    // The 'as CalibrationDisplayMode?' cast gives null when the second binding is
                    // unset or of another type, and that case falls through to the default brush.
                    var displayMode = values[1] as CalibrationDisplayMode?;
                    if (displayMode != null)
                    {
                        var val = (CalibrationDisplayMode)displayMode;
                        if (values[2] is double)
                        {
                            var minVal = (double)values[2];
                            if (values[3] is double)
                            {
                                var maxVal = (double)values[3];
                                this.Value = value;
                                this.DisplayMode = val;
                                this.MinValue = minVal;
                                this.MaxValue = maxVal;

                                return ColorHelper.ComputeColor(Value, this.MinValue, this.MaxValue, val);
                            }
                        }
                    }
                }
                return DefaultColorBrush;
            }
            catch (Exception)
            {
                // Among other failures, this covers fewer than four values (an index out of range)
                // and any exception thrown inside ComputeColor.
                return DefaultColorBrush;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Helper Functions

        private void SetUpColorHelper()
        {
            ValueHeatmapColors = new Color[] { LowColor, MidColor, HighColor };
            DiffHeatmapColors = new Color[] { LowDiffColor, MidDiffColor, HighDiffColor };
            FixedColors = new Color[] { FixedColor };
            ColorHelper = new CellColorHelper(ValueHeatmapColors, DiffHeatmapColors, FixedColors);
        }
        #endregion

    }
}
