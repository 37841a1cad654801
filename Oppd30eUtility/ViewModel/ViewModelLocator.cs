/*
 * Registers the application's view models in the shared SimpleIoc.Default container and exposes
 * each one as a property for XAML bindings. Every getter asks the service locator for its
 * registered type, so repeated reads return the container's single cached instance instead of a
 * new object.
 */
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;

namespace BELTEDOR.Oppd30eUtility.ViewModel
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // Points the common service locator at SimpleIoc.Default. The getters below resolve
            // through ServiceLocator.Current, so they depend on this having run first.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<MainViewModel>();

            SimpleIoc.Default.Register<LightControlViewModel>();
            SimpleIoc.Default.Register<MonitorControlViewModel>();
            SimpleIoc.Default.Register<AddNetworkViewModel>();
            SimpleIoc.Default.Register<SequenceViewModel>();
        }

        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public LightControlViewModel Light
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LightControlViewModel>();
            }
        }

        public MonitorControlViewModel Monitor
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MonitorControlViewModel>();
            }
        }

        public AddNetworkViewModel AddNet
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AddNetworkViewModel>();
            }
        }

        /// <summary>
        /// Returns the same SequenceViewModel on every read, so any parent hooked up through
        /// SetParentViewModel stays attached to the instance that views bind to.
        /// </summary>
        public SequenceViewModel Sequence
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SequenceViewModel>();
            }
        }

        /// <summary>
        /// Empty: nothing is unregistered or disposed.
        /// </summary>
        public static void Cleanup()
        {
        }
    }
}
