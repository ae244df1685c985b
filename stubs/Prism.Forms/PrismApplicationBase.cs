// Stand-in for Prism.PrismApplicationBase (Prism.Forms), written for MelroNex: the application
// base that builds the container, lets the platform and the app register their types, and
// wires view models to views.
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Forms;

namespace Prism
{
    /// <summary>
    /// The constructor does the whole start, as Prism does: container, the platform's
    /// RegisterTypes, the app's RegisterTypes, then OnInitialized (which sets up the first
    /// page, usually through NavigationService).
    /// </summary>
    public abstract class PrismApplicationBase : Application
    {
        private readonly IContainerExtension _containerExtension;

        protected PrismApplicationBase()
            : this(null)
        {
        }

        protected PrismApplicationBase(IPlatformInitializer platformInitializer)
        {
            _containerExtension = CreateContainerExtension();
            var container = _containerExtension;
            ViewModelLocator.ViewModelFactory = (view, viewModelType) =>
                container.Resolve(viewModelType, (typeof(INavigationService), (object)CreateNavigationService(container, view as Element)));

            RegisterRequiredTypes(container);
            platformInitializer?.RegisterTypes(container);
            RegisterTypes(container);
            NavigationService = CreateNavigationService(container, null);
            OnInitialized();
        }

        public IContainerProvider Container => _containerExtension;

        /// <summary>
        /// Bound to no page: it navigates from the page on top.
        /// </summary>
        protected INavigationService NavigationService { get; set; }

        internal IContainerExtension ContainerExtension => _containerExtension;

        protected abstract IContainerExtension CreateContainerExtension();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        /// <summary>
        /// A navigation service that navigates from the page of the given element.
        /// </summary>
        internal static INavigationService CreateNavigationService(IContainerExtension container, Element source)
        {
            return new PageNavigationService(container) { Source = source };
        }

        private void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance(typeof(IContainerExtension), _containerExtension);
            containerRegistry.RegisterInstance(typeof(IContainerProvider), _containerExtension);
            containerRegistry.RegisterInstance(typeof(IContainerRegistry), _containerExtension);
            containerRegistry.Register(typeof(INavigationService), typeof(PageNavigationService));
            containerRegistry.RegisterSingleton(typeof(IPageDialogService), typeof(PageDialogService));
            containerRegistry.RegisterSingleton(typeof(IDialogService), typeof(DialogService));
            containerRegistry.RegisterSingleton(typeof(IDeviceService), typeof(DeviceService));
        }
    }
}
