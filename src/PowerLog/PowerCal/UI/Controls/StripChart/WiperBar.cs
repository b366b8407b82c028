using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Ixravo.PowerCal.ViewModels;

namespace PowerCal.UI.Controls.StripChart
{
    /// <summary>
    /// The wiper bar under the strip charts, the view of the <see cref="WiperBarViewModel"/> it gets as its data
    /// context: the whole log from left to right, the window the charts show as a band and the cursor as a line. The
    /// mouse wheel zooms the window about the pointer, a click centres the window there.
    /// </summary>
    public class WiperBar : FrameworkElement
    {
        private static readonly Pen CursorPen = new Pen(Brushes.Red, 1);
        private static readonly Pen WindowPen = new Pen(Brushes.SteelBlue, 1);

        public WiperBar()
        {
            Height = 24;
            DataContextChanged += WiperBar_DataContextChanged;
        }

        private WiperBarViewModel ViewModel => DataContext as WiperBarViewModel;

        private void WiperBar_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is WiperBarViewModel previous)
            {
                previous.StopListening();
                previous.PropertyChanged -= ViewModel_PropertyChanged;
            }
            if (e.NewValue is WiperBarViewModel wiperBar)
            {
                wiperBar.StartListening();
                wiperBar.PropertyChanged += ViewModel_PropertyChanged;
            }
            InvalidateVisual();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(InvalidateVisual);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Brushes.WhiteSmoke, null, new Rect(RenderSize));
            if (ViewModel?.DaqController.ActiveBuffer == null)
            {
                return;
            }
            var width = ActualWidth;
            var windowWidth = System.Math.Max(1, (ViewModel.WindowEnd - ViewModel.WindowStart) * width);
            drawingContext.DrawRectangle(Brushes.LightSteelBlue, WindowPen, new Rect(ViewModel.WindowStart * width, 0, windowWidth, ActualHeight));
            var cursor = ViewModel.NormalizedCursor * width;
            drawingContext.DrawLine(CursorPen, new Point(cursor, 0), new Point(cursor, ActualHeight));
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            ViewModel?.ChangeZoom(e.Delta / Mouse.MouseWheelDeltaForOneLine, PointerFraction(e));
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            ViewModel?.CenterWindowAtTime(PointerFraction(e));
            e.Handled = true;
        }

        private double PointerFraction(MouseEventArgs e)
        {
            return e.GetPosition(this).X / ActualWidth;
        }
    }
}
