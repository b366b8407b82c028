/*
 * Maps a CalibrationItemType value to a pack URI for a 16-pixel icon in the PowerCal.ParameterTree
 * assembly, so WPF bindings can show one icon per item kind. The conversion works one way only.
 */
using System;
using System.Windows.Data;

namespace PowerCal.UI.Dialogs.ValueConverters
{
    public class ParameterIconConverter : IValueConverter
    {
        private static string sUriPath = "pack://application:,,,/PowerCal.ParameterTree;component/images/";

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed straight to the enum, so a source of any other type throws.
            // Kinds other than the three listed throw NotSupportedException.
            PowerCal.Model.Enums.CalibrationItemType type = (PowerCal.Model.Enums.CalibrationItemType)value;
            switch (type)
            {
                case PowerCal.Model.Enums.CalibrationItemType.Scalar:
                    return new Uri(sUriPath + "Scalar_16x.png");
                case PowerCal.Model.Enums.CalibrationItemType.Function:
                    return new Uri(sUriPath + "Function_16x.png");
                case PowerCal.Model.Enums.CalibrationItemType.Table:
                    return new Uri(sUriPath + "Table_16x.png");
                default:
                    throw new NotSupportedException(string.Format("Invalid CalibrationItemType: {0}", type));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
