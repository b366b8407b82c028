/*
 * Maps a tree item to the URI of a 16-pixel icon in this assembly's images folder. Tune items are
 * matched by the exact type of their calibration item: scalars and string scalars, functions, or
 * maps. Every PID item gets the same icon. Any other value, including a calibration item of
 * another type, gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Calibrations.CalibrationItems;
using Calibrations.Interfaces;
using System.Reflection;
using System.Windows;

namespace PowerCal.UI.Converters
{
    public class ParameterIconConverter : IValueConverter
    {
        /// <summary>
        /// A pack URI built once from the executing assembly's name, so the icon images must be
        /// resources of the assembly that holds this converter.
        /// </summary>
        private static string sUriPath = string.Format("pack://application:,,,/{0};component/images/", Assembly.GetExecutingAssembly().GetName().Name);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Uri iconUri = null;

            // The pattern matches only when the value is a tune item whose TunableCalItem is a
            // non-null ICalibrationItem; anything else falls through to the PID check.
            if ((value as IBaseTuneItemViewModel)?.TunableCalItem is ICalibrationItem tunableCalItem)
            {
                // The types are compared exactly, so a subclass of Scalar, Function or Map gets no
                // icon.
                if (tunableCalItem.GetType() == typeof(Scalar) || tunableCalItem.GetType() == typeof(StringScalar))
                {
                    iconUri = new Uri(sUriPath + "Scalar_16x.png");
                }
                else if (tunableCalItem.GetType() == typeof(Calibrations.CalibrationItems.Function))
                {
                    iconUri = new Uri(sUriPath + "Function_16x.png");
                }
                else if (tunableCalItem.GetType() == typeof(Map))
                {
                    iconUri = new Uri(sUriPath + "Table_16x.png");
                }
            }
            else if (value is IBasePidItemViewModel)
            {
                iconUri = new Uri(sUriPath + "Pid_16x.png");
            }

            return iconUri;
        }


        /// <summary>
        /// Binding is one-way only; converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
