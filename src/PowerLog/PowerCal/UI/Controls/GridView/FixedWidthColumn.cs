/*
 * Makes a GridView column whose width can be pinned. While FixedWidth is NaN, Width behaves
 * normally. Once FixedWidth holds a number, the Width coercion replaces every Width value with it.
 * Changing FixedWidth re-runs that coercion, and each column styles its header with the
 * application resource keyed by FixedWidthColumnHeader.
 */
using System.Windows;
using System.Windows.Controls;

namespace PowerCal.UI.Controls.GridView
{

    [StyleTypedProperty(Property = "HeaderContainerStyle", StyleTargetType = typeof(FixedWidthColumnHeader))]
    public class FixedWidthColumn : GridViewColumn
    {
        public double FixedWidth
        {
            get { return (double) GetValue(FixedWidthProperty); }
            set { SetValue(FixedWidthProperty, value); }
        }

        public static readonly DependencyProperty FixedWidthProperty =
            DependencyProperty.Register(
                "FixedWidth", typeof(double), typeof(FixedWidthColumn), new PropertyMetadata(
                    double.NaN, OnFixedWidthChanged));

        /// <summary>
        /// Re-coerces Width so a new FixedWidth takes effect at once, without waiting for the next
        /// Width assignment.
        /// </summary>
        static void OnFixedWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as FixedWidthColumn)?.CoerceValue(WidthProperty);
        }
        static FixedWidthColumn()
        {
            // The null argument resolves to the property-changed callback, so this overload adds
            // only a coercion, and every value assigned to Width for this column type passes
            // through OnCoerceWidth.
            WidthProperty.OverrideMetadata(typeof(FixedWidthColumn), new FrameworkPropertyMetadata(null, OnCoerceWidth));
        }

        /// <summary>
        /// Example: with FixedWidth 80, a Width of 120 is coerced to 80; with FixedWidth NaN, the
        /// 120 is kept.
        /// </summary>
        static object OnCoerceWidth(DependencyObject d, object baseValue)
        {
            if (!((d as FixedWidthColumn)?.FixedWidth is double width) || double.IsNaN(width))
            {
                return baseValue;
            }
            return width;
        }

        public FixedWidthColumn()
        {
            // FindResource throws when no resource with this key exists, so the application
            // resources must define the header style before any column is created.
            HeaderContainerStyle = (Style) Application.Current.FindResource(typeof(FixedWidthColumnHeader));
        }
    }
    public class FixedWidthColumnHeader : GridViewColumnHeader
    {
        public FixedWidthColumnHeader()
        {
        }
    }
}
