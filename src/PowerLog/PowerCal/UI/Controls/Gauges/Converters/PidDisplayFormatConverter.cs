/*
 * Turns a bound numeric value and an optional format string into display text for a multi-binding,
 * showing "--" for NaN and passing a lone value through unchanged.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace PowerCal.UI.Controls.Gauges.Converters
{
    /// <summary>
    /// Formats a numeric value using an optional format string
    /// </summary>
    public class PidDisplayFormatConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Either input still unset gives null, so nothing shows until the bindings resolve.
            if (values[0] == DependencyProperty.UnsetValue || (values.Length > 1 && values[1] == DependencyProperty.UnsetValue))
                return null;

            if (values.Length == 1)
                return values[0];

            // With two inputs, the first must be a boxed double for the unboxing cast to succeed;
            // a non-string second input counts as no format.
            double lValue = (double)values[0];
            string lFormatString = values[1] as string;
            if (double.IsNaN(lValue))
                return "--";
            else
            {
                if (string.IsNullOrWhiteSpace(lFormatString))
                    return lValue.ToString();
                else
                    return lValue.ToString(lFormatString);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        } 
    }
}
