/*
 * Registers MainViewModel with the SimpleIoc container and exposes it through the common service
 * locator for view bindings.
 */
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using ServiceLocator = CommonServiceLocator.ServiceLocator;

namespace DalveVan.UI.ViewModel
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // The provider must be set before Main is read.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
              SimpleIoc.Default.Register<MainViewModel>();
        }

        public MainViewModel Main => ServiceLocator.Current.GetInstance<MainViewModel>();

        public static void Cleanup()
        {
        }
       
}
}
