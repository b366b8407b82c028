/*
 * Formats a DataPoint as a "key, value" string for display, using each axis's calibration
 * DisplayFormat. It returns null when the input is not a DataPoint or when either tune value is
 * NaN. Conversion is one-way only.
 */
using PowerCal.UI.Controls.Functions.Components;
using PowerCal.UI.Controls.Functions.ViewModels;
using System;
using System.Windows.Data;

namespace PowerCal.UI.Controls.Functions.Converters
{
    public class FunctionPointToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DataPoint dp = value as DataPoint;
            string valueStrings = null;
            if (dp != null)
            {
                // The NaN check always reads the tune values, even for fixed points, so a fixed
                // point whose tune X or Y is NaN also yields null.
                if (!(double.IsNaN((double)dp.X.TuneValue.Value) || double.IsNaN((double)dp.Y.TuneValue.Value)))
                {
                    // Fixed points show their FixedValue pair and all other points show their
                    // TuneValue pair, each formatted with the tune calibration item's
                    // DisplayFormat.
                    var keyData = dp.IsFixedPoint ? (double)dp.X.FixedValue.Value : (double)dp.X.TuneValue.Value;
                    var valueData = dp.IsFixedPoint ? (double)dp.Y.FixedValue.Value : (double)dp.Y.TuneValue.Value;
                    valueStrings = $"{keyData.ToString(dp.X.TuneCalibrationItemRef.DisplayFormat)}, {valueData.ToString(dp.Y.TuneCalibrationItemRef.DisplayFormat)}";
                }
            }
            return valueStrings;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
