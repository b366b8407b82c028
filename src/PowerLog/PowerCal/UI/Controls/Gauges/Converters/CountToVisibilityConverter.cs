using System;
using System.Globalization;
using System.Windows.Data;

namespace PowerCal.UI.Controls.Gauges.Converters
{
    /// <summary>
    /// Converts an integer to a boolean based on if the integer is over one.
    /// </summary>
    internal class CountToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unset or missing counts yield false instead of reaching the cast below.
            if (value == System.Windows.DependencyProperty.UnsetValue || value == null)
                return false;

            // Value must be a boxed int; a count of 1 yields false.
            return (((int)value) > 1); 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
