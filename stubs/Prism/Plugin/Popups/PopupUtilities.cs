// Stand-in for Prism.Plugin.Popups: popup pages within Prism navigation (the top popup is the current page).
using Prism.Common;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Prism.Plugin.Popups
{
    public static class PopupUtilities
    {
        private static int _watching;

        public static PopupPage TopPopup
        {
            get
            {
                var stack = PopupNavigation.Instance.PopupStack;
                return stack.Count > 0 ? stack[stack.Count - 1] : null;
            }
        }

        // The page the user sees: the top popup, else the top modal page, else the main page.
        public static Page GetCurrentPage(Application application)
            => (Page)TopPopup ?? PageUtilities.GetCurrentPage(application);

        // Popups closed outside navigation (back button, background tap) still get
        // OnNavigatedFrom, and the page under them OnNavigatedTo, with empty parameters.
        internal static void WatchSystemPops()
        {
            if (Interlocked.Exchange(ref _watching, 1) == 1)
                return;
            PopupNavigation.Instance.Popped += (sender, e) =>
                PageUtilities.OnSystemPop(e.Page, GetCurrentPage(Application.Current));
        }
    }
}
