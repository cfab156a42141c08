// Stand-in for Prism.Forms (Prism.Navigation): the pages registered for navigation and their view models.
using Xamarin.Forms;

namespace Prism.Navigation
{
    internal class PageRegistry
    {
        private readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();
        private readonly Dictionary<Type, Type> _viewModels = new Dictionary<Type, Type>();

        public void Register(string name, Type pageType, Type viewModelType)
        {
            lock (_pages)
            {
                _pages[name ?? pageType.Name] = pageType;
                if (viewModelType != null)
                    _viewModels[pageType] = viewModelType;
            }
        }

        public Type GetPageType(string name)
        {
            lock (_pages)
            {
                if (_pages.TryGetValue(name, out var pageType))
                    return pageType;
            }
            throw new KeyNotFoundException($"No page is registered for navigation under the name '{name}'.");
        }

        // A registered view model, else by convention: Ns.Views.XPage -> Ns.ViewModels.XPageViewModel.
        public Type GetViewModelType(Type pageType)
        {
            lock (_pages)
            {
                if (_viewModels.TryGetValue(pageType, out var viewModelType))
                    return viewModelType;
            }
            if (pageType.Assembly == typeof(Page).Assembly)
                return null;
            var name = pageType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            return pageType.Assembly.GetType(name);
        }
    }
}
