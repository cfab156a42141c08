// Stand-in for Prism.Forms (Prism.Common): lifecycle calls on a page and its view model, and page lookups.
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Common
{
    public static class PageUtilities
    {
        // Pages being removed by the navigation service itself; pops of any other page come from
        // the system (hardware back, background tap) and get their lifecycle calls here.
        private static readonly HashSet<Page> RemovedByNavigation = new HashSet<Page>();

        public static void InvokeViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewAsT)
                action(viewAsT);
            if (view is BindableObject bindable && bindable.BindingContext is T viewModel && !ReferenceEquals(viewModel, view))
                action(viewModel);
        }

        public static async Task InvokeViewAndViewModelActionAsync<T>(object view, Func<T, Task> action) where T : class
        {
            if (view is T viewAsT)
                await action(viewAsT);
            if (view is BindableObject bindable && bindable.BindingContext is T viewModel && !ReferenceEquals(viewModel, view))
                await action(viewModel);
        }

        public static async Task OnInitializedAsync(Page page, INavigationParameters parameters)
        {
            InvokeViewAndViewModelAction<IInitialize>(page, x => x.Initialize(parameters));
            await InvokeViewAndViewModelActionAsync<IInitializeAsync>(page, x => x.InitializeAsync(parameters));
        }

        public static void OnNavigatedFrom(Page page, INavigationParameters parameters)
        {
            if (page != null)
                InvokeViewAndViewModelAction<INavigatedAware>(page, x => x.OnNavigatedFrom(parameters));
        }

        public static void OnNavigatedTo(Page page, INavigationParameters parameters)
        {
            if (page != null)
                InvokeViewAndViewModelAction<INavigatedAware>(page, x => x.OnNavigatedTo(parameters));
        }

        // The page actually shown inside a page: the current page of a NavigationPage, recursively.
        public static Page GetLeafPage(Page page)
            => page is NavigationPage navigationPage && navigationPage.CurrentPage != null ? GetLeafPage(navigationPage.CurrentPage) : page;

        // The page shown outside popups: the top modal page, else the main page.
        public static Page GetCurrentPage(Application application)
        {
            var mainPage = application?.MainPage;
            if (mainPage == null)
                return null;
            var modalStack = mainPage.Navigation.ModalStack;
            return GetLeafPage(modalStack.Count > 0 ? modalStack[modalStack.Count - 1] : mainPage);
        }

        // The nearest NavigationPage holding the page (or the page itself).
        public static NavigationPage GetNavigationPage(Page page)
        {
            for (var element = (Element)page; element != null; element = element.Parent)
            {
                if (element is NavigationPage navigationPage)
                    return navigationPage;
            }
            return null;
        }

        internal static async Task RemoveByNavigationAsync(Page page, Func<Task> remove)
        {
            lock (RemovedByNavigation)
                RemovedByNavigation.Add(page);
            try
            {
                await remove();
            }
            finally
            {
                lock (RemovedByNavigation)
                    RemovedByNavigation.Remove(page);
            }
        }

        internal static bool IsRemovedByNavigation(Page page)
        {
            lock (RemovedByNavigation)
                return RemovedByNavigation.Contains(page);
        }

        // A page the system removed: left and returned to with empty parameters.
        internal static void OnSystemPop(Page removedPage, Page currentPage)
        {
            if (IsRemovedByNavigation(removedPage))
                return;
            var parameters = new NavigationParameters();
            OnNavigatedFrom(GetLeafPage(removedPage), parameters);
            OnNavigatedTo(currentPage, parameters);
        }

        internal static void WatchSystemPops(NavigationPage navigationPage)
        {
            navigationPage.Popped += (sender, e) =>
                OnSystemPop(e.Page, Plugin.Popups.PopupUtilities.GetCurrentPage(Application.Current));
        }
    }
}
