/*
 * Maps a bound value to a WPF Visibility: Visible when the value implements IColumn, Collapsed for
 * anything else, including null. Conversion is one-way, and ConvertBack throws
 * NotSupportedException.
 */
using System;
using Calibrations.Interfaces;
using System.Windows.Data;
using System.Windows;
using Ixravo.PowerCal.ViewModels.Functions;

namespace PowerCal.UI.Controls.Functions.Converters
{
    public class FunctionColumnVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The 'as' cast yields null for any value that is not an IColumn, which leaves the
            // Collapsed default in place.
            var c = value as IColumn;
            var visibility = Visibility.Collapsed;
            if (c != null)
            {
                visibility = Visibility.Visible;
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
