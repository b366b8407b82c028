/*
 * Shows uint and ushort values as uppercase hex text and parses hex text back. Either direction
 * returns UnsetValue when it can't convert.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WindowsCommon.TypeConverters
{
    public class NumberToHexStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // The runtime type must match exactly, so int, ulong or byte values fall through
                // to UnsetValue. For example, 255u gives "FF".
                if (value.GetType() == typeof(uint))
                {
                    return ((uint)value).ToString("X");
                }
                else if (value.GetType() == typeof(ushort))
                {
                    return ((ushort)value).ToString("X");
                }
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            uint number;
            // HexNumber allows no "0x" prefix, so "FF" parses to 255. The result is always a uint,
            // even when the bound source was a ushort.
            if (value != null && UInt32.TryParse((string)value, System.Globalization.NumberStyles.HexNumber, null, out number))
            {
                return number;
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
