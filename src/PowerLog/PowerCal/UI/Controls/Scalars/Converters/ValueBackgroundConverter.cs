/*
 * Chooses a background brush for a numeric scalar from its actual value, default value and display
 * mode. Fixed mode gives gray, equal values give the window brush, and a value above or below the
 * default gets a red or blue tint.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Ixravo.PowerCal.ViewModels.Enums;

namespace PowerCal.UI.Controls.Scalars.Converters
{
    public class ValueBackgroundConverter : IMultiValueConverter
    {
        public Brush FixedColor { get; set; } = Brushes.LightGray;

        public Brush DefaultColor { get; set; } = SystemColors.WindowBrush;

        public Brush ValueHighColor { get; set; } = new SolidColorBrush(Color.FromRgb(239, 154, 148));

        public Brush ValueLowColor { get; set; } = new SolidColorBrush(Color.FromRgb(162, 192, 242));

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Any(x => x == DependencyProperty.UnsetValue))
            {
                return null;
            }

            double actualValue = (double)values[0];
            double defaultValue = (double)values[1];

            Brush result;

            if ((CalibrationDisplayMode)values[2] == CalibrationDisplayMode.Fixed)
            {
                result = FixedColor;
            }
            else if (actualValue == defaultValue)
            {
                result = DefaultColor;
            }
            else
            {
                // E.g. actual 5.2 with default 5.0 gives ValueHighColor and 4.8 gives
                // ValueLowColor; NaN fails both comparisons and gets the low colour.
                result = actualValue > defaultValue ? ValueHighColor : ValueLowColor;
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
