// Stand-in for Prism.Forms (Prism.Navigation): the pages registered for navigation and their view models by convention.
using Xamarin.Forms;

namespace Prism.Navigation
{
    internal class PageRegistry
    {
        private readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();

        public void Register(string name, Type pageType)
        {
            lock (_pages)
                _pages[name ?? pageType.Name] = pageType;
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

        // By convention: Ns.Views.XPage -> Ns.ViewModels.XPageViewModel.
        public Type GetViewModelType(Type pageType)
        {
            if (pageType.Assembly == typeof(Page).Assembly)
                return null;
            var name = pageType.FullName.Replace(".Views.", ".ViewModels.");
            name += name.EndsWith("View") ? "Model" : "ViewModel";
            return pageType.Assembly.GetType(name);
        }
    }
}
