/*
 * Empty view model with no state or commands, exposed by ViewModelLocator.
 */
using GalaSoft.MvvmLight;

namespace PowerCal.UI.Controls.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        public MainViewModel()
        {
        }
    }
}
