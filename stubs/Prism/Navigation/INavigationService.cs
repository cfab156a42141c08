// Stand-in for Prism.Forms (Prism.Navigation): navigation by page name or URI, bound to one page.
namespace Prism.Navigation
{
    public interface INavigationService
    {
        // name: "XPage" (relative: pushed from the bound page), "A/B", or absolute "/A/B" (replaces the main page).
        Task<INavigationResult> NavigateAsync(string name);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated);

        // Closes the bound page (popup, NavigationPage entry or modal page).
        Task<INavigationResult> GoBackAsync();

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
    }
}
