/*
 * Converts between WPF Color and ColorType in both directions for bindings, and returns null when
 * the input isn't the expected type.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace WindowsCommon.TypeConverters
{
    public class ColorToColorTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object retVal = null;
            if (value is ColorType)
            {
                var c = (ColorType)value;
                retVal = Color.FromArgb((byte)c.A, (byte)c.R, (byte)c.G, (byte)c.B);
            }
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            object retVal = null;
            if (value is Color)
            {
                var c = (Color)value;
                // ColorType takes its channels in R, G, B, A order, while Color.FromArgb above
                // takes alpha first.
                retVal = new ColorType(c.R, c.G, c.B, c.A);
            }
            return retVal;
        }
    }
}
