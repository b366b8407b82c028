/*
 * Binding converter that turns a bool into a Visibility. An optional string parameter can invert
 * the mapping and choose which Visibility stands for false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WindowsCommon.TypeConverters
{
    public class GenericBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                bool invert = false;
                if (parameter != null && parameter is string)
                {
                    // The exact word "invert" flips the mapping. It is also checked below against
                    // enum names, matches none, and so leaves Collapsed as the false value.
                    invert = ((parameter as string) == "invert");
                }
                bool flag = (bool)value;
                var visibleValue = System.Windows.Visibility.Visible;
                var invisibleValue = System.Windows.Visibility.Collapsed;

                if (parameter != null && parameter is string)
                {
                    var parameterStr = (string)parameter;
                    // A leading "!" inverts and is removed before the name lookup, so "!Hidden"
                    // gives Hidden for true and Visible for false.
                    if (parameterStr.StartsWith("!"))
                    {
                        invert = true;
                        parameterStr = parameterStr.Substring(1);
                    }

                    var visibilityValues = typeof(System.Windows.Visibility).GetEnumValues();
                    foreach (System.Windows.Visibility vis in visibilityValues)
                    {
                        // Names are compared case-sensitively, and an unknown name keeps
                        // Collapsed.
                        if (typeof(System.Windows.Visibility).GetEnumName(vis) == parameterStr)
                        {
                            invisibleValue = vis;
                            break;
                        }
                    }
                }

                if (invert)
                {
                    flag = !flag;
                }

                return (flag ? visibleValue : invisibleValue);
            }

            // Input that isn't a bool passes through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
