/*
 * Turns a calibration display mode into a Visibility, showing an element only when the bound mode
 * matches the one named by the converter parameter. The parameter may be an enum value or a
 * string, and a string with a leading "!" flips the test so the element shows for every other
 * mode.
 */
using Ixravo.PowerCal.ViewModels.Enums;
using System;
using System.Globalization;
using System.Windows.Data;

namespace PowerCal.UI.Controls.Maps.Converters
{
    public class DisplayModeToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mode = (CalibrationDisplayMode)value;
            // With no parameter, or a string that fails to parse, the comparison falls back to the
            // enum value zero.
            CalibrationDisplayMode targetMode = 0;
            bool invert = false;
            if (parameter != null)
            {
                if (parameter is CalibrationDisplayMode)
                {
                    // Targetmode is a display mode
                    var paramMode = (CalibrationDisplayMode)parameter;
                    targetMode = paramMode;
                }
                else if (parameter is string)
                {
                    // Targetmode is maybe a string. Convert to a Display mode
                    // If the string starts with "!" - invert it
                    var paramMode = parameter as string;
                    if (paramMode.StartsWith("!"))
                    {
                        invert = true;
                        // For example "!Fixed" becomes "Fixed" with invert set, so the element is
                        // collapsed only in Fixed mode.
                        paramMode = paramMode.Substring(1);
                    }
                    if (Enum.TryParse(paramMode, out CalibrationDisplayMode newMode))
                    {
                        targetMode = newMode;
                    }
                }
            }
            if (invert)
            {
                return mode != targetMode ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
            else
            {
                return mode == targetMode ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
