// Stand-in for Prism.Unity.Forms: the Xamarin.Forms application base that builds the container and navigates.
using Prism.AppModel;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Plugin.Popups;
using Prism.Services;
using Unity;
using Xamarin.Forms;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        private readonly UnityContainerAdapter _containerExtension;

        // Registers Prism's services, the platform's types, then the app's, and calls OnInitialized.
        protected PrismApplication(IPlatformInitializer platformInitializer = null)
        {
            _containerExtension = new UnityContainerAdapter(new UnityContainer());
            RegisterRequiredTypes(_containerExtension);
            platformInitializer?.RegisterTypes(_containerExtension);
            RegisterTypes(_containerExtension);

            NavigationService = _containerExtension.CreateNavigationService();
            PopupUtilities.WatchSystemPops();
            ModalPopped += (sender, e) => PageUtilities.OnSystemPop(e.Modal, PopupUtilities.GetCurrentPage(this));

            OnInitialized();
        }

        public IContainerProvider Container => _containerExtension;

        protected INavigationService NavigationService { get; set; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance<IContainerProvider>(_containerExtension);
            containerRegistry.RegisterInstance<IContainerRegistry>(_containerExtension);
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.RegisterSingleton<IPageDialogService, PageDialogService>();
            // Pages get their own bound service as a resolve override; anything else gets this one.
            _containerExtension.Instance.RegisterFactory<INavigationService>(c => _containerExtension.CreateNavigationService());
        }

        protected override void OnResume()
        {
            base.OnResume();
            PageUtilities.InvokeViewAndViewModelAction<IApplicationLifecycleAware>(PageUtilities.GetCurrentPage(this), x => x.OnResume());
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            PageUtilities.InvokeViewAndViewModelAction<IApplicationLifecycleAware>(PageUtilities.GetCurrentPage(this), x => x.OnSleep());
        }
    }
}
