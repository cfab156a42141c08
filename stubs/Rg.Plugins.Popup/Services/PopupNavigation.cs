// Stand-in for Rg.Plugins.Popup: the popup stack that the platform (the host's renderer) observes.
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        event EventHandler<PopupNavigationEventArgs> Pushed;
        event EventHandler<PopupNavigationEventArgs> Popped;

        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        private readonly List<PopupPage> _stack = new List<PopupPage>();

        public event EventHandler<PopupNavigationEventArgs> Pushed;
        public event EventHandler<PopupNavigationEventArgs> Popped;

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (_stack) return _stack.ToArray(); }
        }

        /// <summary>
        /// Ignores animate and completes at once, unlike Rg.Plugins.Popup, whose task ends only
        /// after the page is shown, animated if asked.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (_stack)
            {
                if (_stack.Contains(page))
                    throw new InvalidOperationException("This popup page is already shown.");
                _stack.Add(page);
            }
            // Parented to the application so that its resources and styles apply.
            page.Parent = Application.Current;
            Pushed?.Invoke(this, new PopupNavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (_stack)
            {
                if (!_stack.Remove(page))
                    throw new InvalidOperationException("This popup page is not shown.");
            }
            Popped?.Invoke(this, new PopupNavigationEventArgs(page));
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
