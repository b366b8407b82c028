/*
 * Code-behind for a strip chart container user control. The constructor builds the XAML-defined
 * content and subscribes OnLoaded to Loaded, but the Loaded handler and both grid methods have
 * empty bodies.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;

namespace PowerCal.UI.Controls.Boards
{
    /// <summary>
    /// Interaction logic for StripChartContainer.xaml
    /// </summary>
    public partial class StripChartContainer : UserControl
    {
        public StripChartContainer()
        {
            this.InitializeComponent();
            this.Loaded += OnLoaded;
        }


        private void OnLoaded(object sender, RoutedEventArgs eventArgs)
        {

        }

        private void StripChartBoardItemGrid_Loaded()
        {

        }


        private void StripChartBoardItemGrid_UnLoaded()
        {

        }
    }
}
