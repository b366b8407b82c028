/*
 * Modal dialog for editing a strip chart's min/max view model. OK closes with DialogResult true
 * only when the view model reports no errors and no element under MinMax_Grid has a validation
 * error. Cancel closes with false.
 */
using Ixravo.PowerCal.ViewModels.StripChart;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PowerCal.UI.Controls.StripChart
{
    /// <summary>
    /// Interaction logic for SetStripChartMinMax.xaml
    /// </summary>
    public partial class SetStripChartMinMax : Window
    {
        public StripChartMinMaxViewModel Data { get { return this.DataContext as StripChartMinMaxViewModel; } }

        public SetStripChartMinMax(Window owner, StripChartMinMaxViewModel dataContext)
        {
            // DataContext and Owner are set before InitializeComponent so bindings resolve against
            // the data right away. The name is appended afterwards, so the title from XAML is kept
            // as its prefix.
            this.DataContext = dataContext;
            this.Owner = owner;
            InitializeComponent();
            this.Title += " - " + dataContext.Name;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckErrors())
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        private bool CheckErrors()
        {
            var lData = this.DataContext as StripChartMinMaxViewModel;
            // A missing or wrong-typed DataContext counts as an error, which keeps the dialog
            // open.
            return (lData?.HasErrors ?? true) || !IsValid(MinMax_Grid);
        }

        /// <summary>
        /// Walks the visual tree depth-first and stops at the first element whose
        /// Validation.HasError is set.
        /// </summary>
        private bool IsValid(DependencyObject obj)
        {
            if (Validation.GetHasError(obj))
                return false;

            for (int i = 0; i != VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (!IsValid(child))
                    return false;
            }

            return true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
