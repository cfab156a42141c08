// Stand-in for Prism.Forms (Prism.Navigation): lifecycle interfaces of pages and view models.
namespace Prism.Navigation
{
    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware
    {
    }

    // Called once, before the page is shown.
    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    // Awaited once, before the page is shown.
    public interface IInitializeAsync
    {
        Task InitializeAsync(INavigationParameters parameters);
    }
}
