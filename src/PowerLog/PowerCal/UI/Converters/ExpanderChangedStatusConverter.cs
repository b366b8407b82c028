/*
 * Multi-value converter for expanders that picks a brush from four bool bindings in priority
 * order. The order is unsaved changes, warning, differs-from-fixed, then selected (values[0] to
 * values[3]). ExpanderDefaultBrush is used when none is true and also whenever evaluation throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace PowerCal.UI.Converters
{
    public class ExpanderChangedStatusConverter : IMultiValueConverter
    {
        public Brush UnsavedChangesBrush { get; set; }
        public Brush DifferentFromFixedBrush { get; set; }
        public Brush WarningBrush { get; set; }
        public Brush IsSelectedBrush { get; set; }
        public Brush ExpanderDefaultBrush { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A value counts as true only if it is not UnsetValue and casts to true. An unset
            // binding therefore reads as false instead of breaking the cast.
            Func<object, bool> EvaluateBoolean = value => value.Equals(System.Windows.DependencyProperty.UnsetValue) == false && ((bool)(value));

            try
            {
                if (EvaluateBoolean(values[0]))
                {
                    return UnsavedChangesBrush;
                }
                else if (EvaluateBoolean(values[1]))
                {
                    return WarningBrush;
                }
                else if (EvaluateBoolean(values[2]))
                {
                    return DifferentFromFixedBrush;
                }
                else if (EvaluateBoolean(values[3]))
                {
                    return IsSelectedBrush;
                }
                else
                {
                    return ExpanderDefaultBrush;
                }
            }
            catch
            {
                return ExpanderDefaultBrush;
            }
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
