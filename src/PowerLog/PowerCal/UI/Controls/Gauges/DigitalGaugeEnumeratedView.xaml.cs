/*
 * Code-behind for the enumerated digital gauge view; its only job is to build the XAML-defined
 * content in the constructor.
 */
using System.Windows.Controls;

namespace PowerCal.UI.Controls.Gauges 
{
    /// <summary>
    /// Interaction logic for DigitalGaugeEnumeratedView.xaml
    /// </summary>
    public partial class DigitalGaugeEnumeratedView : UserControl
    {
        public DigitalGaugeEnumeratedView()
        {
            InitializeComponent();
        }
    }
}
