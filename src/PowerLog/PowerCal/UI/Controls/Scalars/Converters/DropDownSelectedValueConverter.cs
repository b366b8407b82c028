/*
 * Chooses which double a drop-down shows: the second bound value in Fixed display mode, and the
 * first in any other mode. The bindings are expected in the order max possible value, default
 * value, display mode.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Ixravo.PowerCal.ViewModels.Enums;

namespace PowerCal.UI.Controls.Scalars.Converters
{
    public class DropDownSelectedValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns null while any binding is still unresolved, so the casts below never see
            // UnsetValue.
            if (values.Any(x => x == DependencyProperty.UnsetValue))
            {
                return null;
            }

            double maxPossibleValue = (double)values[0];
            double defaultValue = (double)values[1];
            double val;

            if ((CalibrationDisplayMode)values[2] == CalibrationDisplayMode.Fixed)
            {
                val = defaultValue;
            }
            else
            {
                val = maxPossibleValue;
            }

            return val;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Only one element is returned, so only the first binding receives the edit; a
            // non-double value makes the cast throw.
            return new object[] { (double)value };
        }
    }
}
