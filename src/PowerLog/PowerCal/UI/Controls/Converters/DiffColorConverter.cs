/*
 * Picks one of four brushes for a value cell from a numeric difference and a calibration display
 * mode, for use in a multi-binding. The brushes are set from outside, and each call returns those
 * same brush instances.
 */
using Ixravo.PowerCal.ViewModels.Enums;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace PowerCal.UI.Controls.Converters
{
    public class DiffColorConverter : IMultiValueConverter
    {
        public SolidColorBrush DecreasedColor { get; set; }
        public SolidColorBrush IncreasedColor { get; set; }
        public SolidColorBrush DefaultColor { get; set; }
        public SolidColorBrush FixedColor { get; set; }

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both bound values must be present with exactly these types. A boxed int or an unset
            // value falls through to DefaultColor.
            if (values[0] is double value && values[1] is CalibrationDisplayMode mode)
            {
                if (mode == CalibrationDisplayMode.Fixed)
                {
                    return FixedColor;
                }

                if (value == 0)
                {
                    return DefaultColor;
                }

                // NaN fails both this test and the zero test, so it gets DecreasedColor.
                if (value > 0)
                {
                    return IncreasedColor;
                }

                return DecreasedColor;
            }

            return DefaultColor;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
