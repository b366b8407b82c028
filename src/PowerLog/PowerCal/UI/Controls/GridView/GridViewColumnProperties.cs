using System.Windows;

namespace PowerCal.UI.Controls.GridView
{
    /// <summary>
    /// Holds one attached string per element, set from XAML through the Get/Set pair below.
    /// </summary>
    public class GridViewColumnProperties
    {

        /// <summary>
        /// Returns the metadata default if nothing was set.
        /// </summary>
        public static string GetTargetProperty(DependencyObject obj)
        {
            return (string)obj.GetValue(TargetPropertyProperty);
        }

        public static void SetTargetProperty(DependencyObject obj, string value)
        {
            obj.SetValue(TargetPropertyProperty, value);
        }

        // Using a DependencyProperty as the backing store for TargetProperty.  This enables animation, style, binding, etc...
        public static readonly DependencyProperty TargetPropertyProperty =
            DependencyProperty.RegisterAttached("TargetProperty", typeof(string), typeof(GridViewColumnProperties), new PropertyMetadata(""));
    }
}
