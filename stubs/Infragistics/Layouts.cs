// Stand-in for Infragistics' XamTileManager (InfragisticsWPF Layouts), which no registry here serves: its items one
// under the other, each with the size constraints the code sets, over a transparent area that takes the mouse and drops.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.infragistics.com/xaml", "Infragistics.Controls.Layouts")]

namespace Infragistics.Controls.Layouts
{
    public class TileConstraints
    {
        public double PreferredHeight { get; set; } = double.NaN;

        public double PreferredWidth { get; set; } = double.NaN;
    }

    public class XamTileManager : ItemsControl
    {
        public static readonly DependencyProperty ConstraintsProperty =
            DependencyProperty.RegisterAttached("Constraints", typeof(TileConstraints), typeof(XamTileManager), new PropertyMetadata(null, Constraints_Changed));

        public static void SetConstraints(DependencyObject element, TileConstraints value)
        {
            element.SetValue(ConstraintsProperty, value);
        }

        protected override void OnRender(DrawingContext drawingContext) =>
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));

        private static void Constraints_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement tile && e.NewValue is TileConstraints constraints)
            {
                tile.Width = constraints.PreferredWidth;
                tile.Height = constraints.PreferredHeight;
            }
        }
    }
}
