/*
 * Multi-value converter that picks a background brush from two flags. If the first value is true
 * it returns a red gradient; otherwise, if the second value is true, it returns a white-to-green
 * gradient; otherwise it returns null. Both brushes are built in the constructor and kept in
 * static properties.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace PowerCal.UI.Controls.Scalars.Converters
{
    public class BoolToSavedUnsavedChangesConverter : IMultiValueConverter
    {
        /// <summary>
        /// Each new instance rebuilds both brushes and overwrites the static properties, so all
        /// instances share the brushes created last.
        /// </summary>
        public BoolToSavedUnsavedChangesConverter()
        {
            UnsavedChanges = new LinearGradientBrush();
            // Start and end points run from top centre to bottom centre in relative coordinates,
            // so the gradient is vertical and scales with the element.
            UnsavedChanges.StartPoint = new Point(0.5, 0);
            UnsavedChanges.EndPoint = new Point(0.5, 1);
            UnsavedChanges.MappingMode = BrushMappingMode.RelativeToBoundingBox;

            GradientStop gradStop1 = new GradientStop();
            gradStop1.Color = (Color)ColorConverter.ConvertFromString("#FFB20F0F");
            gradStop1.Offset = 0.233;

            UnsavedChanges.GradientStops.Add(gradStop1);

            GradientStop gradStop2 = new GradientStop();
            gradStop2.Color = (Color)ColorConverter.ConvertFromString("#FFFF4040");
            gradStop2.Offset = 0.807;

            UnsavedChanges.GradientStops.Add(gradStop2);

            GradientStop gradStop3 = new GradientStop();
            gradStop3.Color = (Color)ColorConverter.ConvertFromString("#7FFF0F0F");
            gradStop3.Offset = 1;

            UnsavedChanges.GradientStops.Add(gradStop3);

            SavedChanges = new LinearGradientBrush(Colors.White, Colors.Green, new Point(0.5, 0), new Point(0.5, 1));
        }

        private static LinearGradientBrush UnsavedChanges { get; set; }

        private static LinearGradientBrush SavedChanges { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The first flag is checked first, so when both are true the unsaved brush wins; a
            // non-bool value counts as false, and an array shorter than two throws once this check
            // fails.
            if (values[0] is bool && (bool)values[0])
            {
                return UnsavedChanges;
            }

            if (values[1] is bool && (bool)values[1])
            {
                return SavedChanges;
            }

            // Neither flag set gives null, so the target gets no brush.
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
