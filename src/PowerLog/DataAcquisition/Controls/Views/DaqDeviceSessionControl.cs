/*
 * Lookless control whose style key points at its own type, so WPF takes its template from the
 * theme style keyed by that type; a typed DataContext property hides the base one.
 */
using System.Windows;
using System.Windows.Controls;
using DataAcquisition.Controls.ViewModels;

namespace DataAcquisition.Controls.Views
{
    public class DaqDeviceSessionControl : Control
    {
        static DaqDeviceSessionControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DaqDeviceSessionControl), new FrameworkPropertyMetadata(typeof(DaqDeviceSessionControl)));
        }

        public new DaqDeviceSessionControlViewModel DataContext
        {
            // Returns null when the base DataContext holds anything other than a
            // DaqDeviceSessionControlViewModel.
            get { return base.DataContext as DaqDeviceSessionControlViewModel; }
            set
            {
                if(value != base.DataContext)
                    base.DataContext = value;
            }
        }
    }
}
