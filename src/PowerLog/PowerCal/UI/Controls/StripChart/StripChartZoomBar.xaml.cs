using System;
using System.Windows;
using System.Windows.Controls;
using Common;
using DataAcquisition.Common;

namespace PowerCal.UI.Controls.StripChart
{
    /// <summary>
    /// The bar under the strip charts: zooms and pans the time window that all charts share (the program's one
    /// <see cref="DaqController"/>), by the steps of the charts' arrow keys.
    /// </summary>
    public partial class StripChartZoomBar : UserControl
    {
        private const double ZoomPercentage = 0.1;
        private readonly TimeSpan _panTimeSpan = TimeSpan.FromMilliseconds(500);

        public StripChartZoomBar()
        {
            InitializeComponent();
        }

        private static DaqController DaqController => DILocator.Instance.One<DaqController>();

        private void ZoomIn_Click(object sender, RoutedEventArgs e) => DaqController.ZoomIn(ZoomPercentage);

        private void ZoomOut_Click(object sender, RoutedEventArgs e) => DaqController.ZoomOut(ZoomPercentage);

        private void PanLeft_Click(object sender, RoutedEventArgs e) => DaqController.PanLeft(_panTimeSpan);

        private void PanRight_Click(object sender, RoutedEventArgs e) => DaqController.PanRight(_panTimeSpan);
    }
}
