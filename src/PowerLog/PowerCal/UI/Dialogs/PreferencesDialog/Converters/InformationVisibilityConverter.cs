/*
 * Shows a bound element only when its value is a string with non-whitespace text; null, blank or
 * non-string values collapse it. It works one way only, as ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using PowerCal.UI.Dialogs.InteractionDialogs;

namespace PowerCal.UI.Dialogs.PreferencesDialog.Converters
{
    class InformationVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (string.IsNullOrWhiteSpace(value as string))
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
