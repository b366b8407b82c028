/*
 * Multi-value converter that picks a brush from three bool bindings in priority order. Unsaved
 * changes (values[0]) win, then warning (values[1]), then differs-from-fixed (values[2]). If none
 * is true it returns null, so no brush is applied.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace PowerCal.UI.Converters
{
    public class ChangedStatusConverter : IMultiValueConverter
    {
        public Brush UnsavedChangesBrush { get; set; }
        public Brush DifferentFromFixedBrush { get; set; }
        public Brush WarningBrush { get; set; }


        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Brush returnBrush = null;

            // An unset first binding yields no brush at once. Only values[0] is checked for
            // UnsetValue; the other two values are cast directly.
            if (values[0] == System.Windows.DependencyProperty.UnsetValue)
            {
                return null;
            }
            if ((bool)values[0] == true)
            {
                returnBrush = UnsavedChangesBrush;
            }
            else if ((bool)values[1] == true)
            {
                returnBrush = WarningBrush;
            }
            else if ((bool)values[2] == true)
            {
                returnBrush = DifferentFromFixedBrush;
            }

            return returnBrush;
        }


        /// <summary>
        /// Binding is one-way only; converting back always throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
