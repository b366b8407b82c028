/*
 * Points the common ServiceLocator at MvvmLight's default SimpleIoc container and registers
 * MainViewModel there. Main resolves the instance through the locator.
 */
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Practices.ServiceLocation;

namespace PowerCal.UI.Controls.ViewModel
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<MainViewModel>();
        }

        public MainViewModel Main
        {
            // SimpleIoc returns its cached default instance, so repeated reads give the same
            // MainViewModel.
            get { return ServiceLocator.Current.GetInstance<MainViewModel>(); }
        }

        public static void Cleanup()
        {
        }
    }
}
