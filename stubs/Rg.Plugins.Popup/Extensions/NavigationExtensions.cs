// Stand-in for Rg.Plugins.Popup: the namespace of the popup calls on a page's INavigation, which the app imports but does not call.
namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
    }
}
