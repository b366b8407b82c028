/*
 * String counterpart of the double drop-down converter. It shows the second bound value in Fixed
 * mode and the first otherwise, and writes edits back to the first binding only.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Ixravo.PowerCal.ViewModels.Enums;

namespace PowerCal.UI.Controls.Scalars.Converters
{
    public class StringDropDownSelectedValueConverter : IMultiValueConverter
    {
         public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Any(x => x == DependencyProperty.UnsetValue))
            {
                return null;
            }

            string maxPossibleValue = (string)values[0];
            string defaultValue = (string)values[1];
            string val;

            // The casts assume the order string, string, CalibrationDisplayMode; a non-null value
            // of another type throws InvalidCastException.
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
            // There is no null check here; a null value yields an array holding null.
            return new object[] { (string)value };
        }
    }
}
