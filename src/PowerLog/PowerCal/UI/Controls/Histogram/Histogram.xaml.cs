/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace PowerCal.UI.Controls.Histogram
{
    public partial class Histogram : UserControl
    {
        public Histogram()
        {
            this.InitializeComponent();
        }
    }
}
