/*
 * Picks one of two Visibility values for WPF bindings, either from a single bool or from several
 * bound values combined by the MatchWhen rule. The multi-value path keeps only the values that are
 * actually bools and treats the others according to the chosen rule. Both ConvertBack methods
 * throw, so the converter only works in one-way bindings.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace DataAcquisition.Controls.Converters
{
    public class BoolToVisibilityConverter : IValueConverter, IMultiValueConverter
    {
        public MultiBoolMatch MatchWhen { get; set; } = MultiBoolMatch.AllAreTrue;

        /// <summary>
        /// Not initialised, so it holds the enum default Visibility.Visible.
        /// </summary>
        public Visibility WhenTrue { get; set; }

        public Visibility WhenFalse { get; set; } = Visibility.Hidden;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool; null or any other type makes this cast throw.
            return ((bool)value) ? WhenTrue : WhenFalse;
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool shouldPlayNewRecordingButtonAnimation = false;

            // Non-bool entries, such as unresolved binding values, are dropped here, and each case
            // below decides how to treat them.
            var boolValues = values.OfType<bool>();
            switch (MatchWhen)
            {
                case MultiBoolMatch.AnyAreTrue:
                    shouldPlayNewRecordingButtonAnimation = boolValues.Any(b => b);
                    break;
                case MultiBoolMatch.AllAreTrue:
                    // A non-bool entry makes this false because the counts differ, e.g. {true,
                    // null} gives 1 bool out of 2 values. An empty array gives true.
                    shouldPlayNewRecordingButtonAnimation = boolValues.All(b => b) && values.Length == boolValues.Count();
                    break;
                case MultiBoolMatch.AnyAreFalse:
                    // A non-bool entry counts as false here.
                    shouldPlayNewRecordingButtonAnimation = boolValues.Any(b => !b) || values.Length > boolValues.Count();
                    break;
                case MultiBoolMatch.AllAreFalse:
                    // Non-bool entries are ignored, and an empty or all-non-bool array gives true.
                    shouldPlayNewRecordingButtonAnimation = boolValues.All(b => !b);
                    break;
                default:
                    throw new InvalidOperationException($"No such MatchWhen value {MatchWhen}");
            }
            return shouldPlayNewRecordingButtonAnimation ? WhenTrue : WhenFalse;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
