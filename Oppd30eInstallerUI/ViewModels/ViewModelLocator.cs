using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;

namespace BELTEDOR.Oppd30eInstallerUI.ViewModels
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // The locator provider is set before registering, so the Main getter resolves through
            // the same SimpleIoc container that holds the registration.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<InstallerMainWindowViewModel>();
        }

        public InstallerMainWindowViewModel Main
        {
            get
            {
                // SimpleIoc caches the default instance, so every binding to Main shares one view
                // model.
                return ServiceLocator.Current.GetInstance<InstallerMainWindowViewModel>();
            }
        }

        public static void Cleanup()
        {
        }
    }
}
