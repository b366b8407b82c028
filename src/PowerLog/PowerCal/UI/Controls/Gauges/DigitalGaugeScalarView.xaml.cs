/*
 * Code-behind for the scalar digital gauge view; its only job is to build the XAML-defined content
 * in the constructor.
 */
using System.Windows.Controls;

namespace PowerCal.UI.Controls.Gauges 
{
    /// <summary>
    /// Interaction logic for DigitalGaugeScalarView.xaml
    /// </summary>
    public partial class DigitalGaugeScalarView : UserControl
    {
        public DigitalGaugeScalarView()
        {
            InitializeComponent();
        }
    }
}
