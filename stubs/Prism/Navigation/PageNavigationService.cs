// Stand-in for Prism.Forms and Prism.Plugin.Popups: the navigation service bound to one page.
using System.Reflection;
using System.Runtime.ExceptionServices;
using Prism.Common;
using Prism.Ioc;
using Prism.Plugin.Popups;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public class PageNavigationService : INavigationService
    {
        private readonly IContainerProvider _container;
        private readonly PageRegistry _registry;

        // Null for the application's own service.
        private readonly Page _page;

        internal PageNavigationService(IContainerProvider container, PageRegistry registry, Page page)
        {
            _container = container;
            _registry = registry;
            _page = page;
        }

        public Task<INavigationResult> NavigateAsync(string name)
            => NavigateAsync(name, null, null, true);

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
            => NavigateAsync(name, parameters, null, true);

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            try
            {
                parameters = parameters ?? new NavigationParameters();
                // Prism splits a query string such as "A?id=1" off each segment into that
                // segment's own parameters; here it is not split off, so it stays part of the name
                // looked up, and every segment shares one parameters object.
                var segments = (name ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (segments.Length == 0)
                    throw new ArgumentException("No page name to navigate to.", nameof(name));

                var from = _page;
                var index = 0;
                if (name.TrimStart().StartsWith("/"))
                    (from, index) = await ReplaceMainPageAsync(segments, parameters);
                for (; index < segments.Length; index++)
                    from = await PushAsync(from, segments[index], parameters, useModalNavigation, animated);
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return new NavigationResult { Success = false, Exception = e };
            }
        }

        public Task<INavigationResult> GoBackAsync()
            => GoBackAsync(null);

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            try
            {
                parameters = parameters ?? new NavigationParameters();
                var application = Application.Current;
                var page = _page ?? PopupUtilities.GetCurrentPage(application);
                var navigationPage = page?.Parent as NavigationPage;
                var modalStack = application?.MainPage?.Navigation.ModalStack ?? Array.Empty<Page>();

                // Unlike Prism.Forms, no IConfirmNavigation or IConfirmNavigationAsync check runs
                // before the page is closed, and the closed page and its view model get no
                // IDestructible.Destroy call.
                if (page is PopupPage popup && PopupNavigation.Instance.PopupStack.Contains(popup))
                {
                    await PageUtilities.RemoveByNavigationAsync(popup, () => PopupNavigation.Instance.RemovePageAsync(popup, true));
                }
                else if (navigationPage != null && navigationPage.Navigation.NavigationStack.Count > 1)
                {
                    if (navigationPage.CurrentPage == page)
                    {
                        await PageUtilities.RemoveByNavigationAsync(page, () => navigationPage.PopAsync(true));
                    }
                    else
                    {
                        navigationPage.Navigation.RemovePage(page);
                    }
                }
                else if (modalStack.Contains((Page)navigationPage ?? page))
                {
                    var modal = (Page)navigationPage ?? page;
                    await PageUtilities.RemoveByNavigationAsync(modal, () => application.MainPage.Navigation.PopModalAsync(true));
                }
                else
                {
                    throw new InvalidOperationException("There is no page to go back to.");
                }

                // The page returned to is taken before OnNavigatedFrom, whose handlers may navigate again.
                var target = PopupUtilities.GetCurrentPage(application);
                PageUtilities.OnNavigatedFrom(page, parameters);
                PageUtilities.OnNavigatedTo(target, parameters);
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return new NavigationResult { Success = false, Exception = e };
            }
        }

        // Absolute navigation: builds the new main page (a NavigationPage takes the following
        // segments as its stack), clears popups and modal pages, and replaces the main page.
        private async Task<(Page Last, int Count)> ReplaceMainPageAsync(string[] segments, INavigationParameters parameters)
        {
            var application = Application.Current;
            var root = await CreatePageAsync(segments[0], parameters);
            var created = new List<Page> { root };
            if (root is NavigationPage navigationPage)
            {
                while (created.Count < segments.Length && !IsPopup(segments[created.Count]))
                {
                    var page = await CreatePageAsync(segments[created.Count], parameters);
                    await navigationPage.PushAsync(page, false);
                    created.Add(page);
                }
            }

            // Every page shown is left: the popups (top first), the modal pages, the main page.
            var left = new List<Page>();
            foreach (var popup in PopupNavigation.Instance.PopupStack.Reverse())
            {
                left.Add(popup);
                await PageUtilities.RemoveByNavigationAsync(popup, () => PopupNavigation.Instance.RemovePageAsync(popup, false));
            }
            if (application.MainPage != null)
            {
                var navigation = application.MainPage.Navigation;
                while (navigation.ModalStack.Count > 0)
                {
                    var modal = navigation.ModalStack[navigation.ModalStack.Count - 1];
                    left.Add(PageUtilities.GetLeafPage(modal));
                    await PageUtilities.RemoveByNavigationAsync(modal, () => navigation.PopModalAsync(false));
                }
                left.Add(PageUtilities.GetLeafPage(application.MainPage));
            }

            // The pages left are not destroyed either, whereas Prism calls IDestructible.Destroy
            // on pages removed by absolute navigation.
            application.MainPage = root;

            foreach (var page in left)
                PageUtilities.OnNavigatedFrom(page, parameters);
            foreach (var page in created)
                PageUtilities.OnNavigatedTo(page, parameters);
            return (created[created.Count - 1], created.Count);
        }

        // Relative navigation from a page: a popup is pushed on the popup stack, a page onto the
        // NavigationPage holding the page (or modally when there is none, or when asked).
        private async Task<Page> PushAsync(Page from, string name, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            var application = Application.Current;
            var page = await CreatePageAsync(name, parameters);
            Page left = null;

            if (application.MainPage == null)
            {
                application.MainPage = page;
            }
            else
            {
                from = from ?? PageUtilities.GetCurrentPage(application);
                left = PopupUtilities.TopPopup ?? PageUtilities.GetLeafPage(from);
                var navigationPage = PageUtilities.GetNavigationPage(from);

                if (page is PopupPage popup)
                    await PopupNavigation.Instance.PushAsync(popup, animated);
                else if (useModalNavigation != true && navigationPage != null)
                    await navigationPage.PushAsync(page, animated);
                else
                    await application.MainPage.Navigation.PushModalAsync(page, animated);
            }

            PageUtilities.OnNavigatedFrom(left, parameters);
            PageUtilities.OnNavigatedTo(page, parameters);
            return page;
        }

        // Creates the page, gives it its view model (built with a navigation service bound to this
        // page) as BindingContext, then initializes both.
        private async Task<Page> CreatePageAsync(string name, INavigationParameters parameters)
        {
            var pageType = _registry.GetPageType(name);
            Page page;
            try
            {
                // Prism resolves the page through the container, so its constructor may take
                // registered dependencies; this stub needs a public parameterless constructor.
                page = (Page)Activator.CreateInstance(pageType);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }

            var viewModelType = _registry.GetViewModelType(pageType);
            if (viewModelType != null)
            {
                var navigationService = new PageNavigationService(_container, _registry, page);
                page.BindingContext = _container.Resolve(viewModelType, (typeof(INavigationService), navigationService));
            }
            if (page is NavigationPage navigationPage)
                PageUtilities.WatchSystemPops(navigationPage);

            await PageUtilities.OnInitializedAsync(page, parameters);
            return page;
        }

        private bool IsPopup(string name)
            => typeof(PopupPage).IsAssignableFrom(_registry.GetPageType(name));
    }
}
