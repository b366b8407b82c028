/*
 * Turns an enum value into display text for bindings. It uses the Name of a DisplayAttribute on
 * the value's member and falls back to the member name.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.ComponentModel.DataAnnotations;

namespace WindowsCommon.TypeConverters
{
    public class EnumDisplayAttributeToStringConverter : IValueConverter
    {
        private string GetEnumDisplay(Enum enumObj)
        {
            // Finds the enum field named by the value's ToString text and takes only the first
            // DisplayAttribute on it.
            DisplayAttribute displayAttribute = enumObj.GetType().GetField(enumObj.ToString()).GetCustomAttributes(false).OfType<DisplayAttribute>().FirstOrDefault();
            if (displayAttribute == null)
            {
                return enumObj.ToString();
            }

            return displayAttribute.Name;
        }

        /// <summary>
        /// Both methods are implemented explicitly, so they can only be called through
        /// IValueConverter.
        /// </summary>
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var enumObj = value as Enum;

            // Null input and input that isn't an enum give null instead of text.
            if (enumObj == null)
            {
                return null;
            }

            return GetEnumDisplay(enumObj);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
