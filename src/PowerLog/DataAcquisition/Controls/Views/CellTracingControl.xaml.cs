/*
 * Keeps a CellTracingViewModel's Viewport equal to the size of the Canvas and has it redraw, both
 * when a new view model arrives as DataContext and whenever the Canvas is resized.
 */
using Ixravo.PowerCal.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace DataAcquisition.Controls.Views
{
    /// <summary>
    /// Interaction logic for CellTracingControl.xaml
    /// </summary>
    public partial class CellTracingControl : UserControl
    {
        public CellTracingControl()
        {
            InitializeComponent();
        }

        private void CellTracingControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(e.NewValue is CellTracingViewModel newTracingVM)
            {
                // Before the first layout pass ActualWidth and ActualHeight are 0, so the real
                // size arrives later through Canvas_SizeChanged.
                newTracingVM.Viewport = new Size(Canvas.ActualWidth, Canvas.ActualHeight);
                newTracingVM.Redraw();
            }
        }

        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(DataContext is CellTracingViewModel tracingVM)
            {
              tracingVM.Viewport = e.NewSize;
              tracingVM.Redraw();
            }
        }
    }
}
