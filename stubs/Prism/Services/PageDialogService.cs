// Stand-in for Prism.Forms (Prism.Services): dialogs through Forms' page dialogs on the application's main page.
using Xamarin.Forms;

namespace Prism.Services
{
    public class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton)
            => ShowAsync(async page =>
            {
                await page.DisplayAlert(title, message, cancelButton);
                return true;
            });

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
            => ShowAsync(page => page.DisplayAlert(title, message, acceptButton, cancelButton));

        public Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons)
            => ShowAsync(page => page.DisplayActionSheet(title, cancelButton, destroyButton, otherButtons));

        public async Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons)
        {
            buttons = (buttons ?? Array.Empty<IActionSheetButton>()).Where(b => b != null).ToArray();
            var cancel = buttons.FirstOrDefault(b => b.IsCancel);
            var destroy = buttons.FirstOrDefault(b => b.IsDestroy);
            var others = buttons.Where(b => !b.IsCancel && !b.IsDestroy).Select(b => b.Text).ToArray();

            var pressed = await DisplayActionSheetAsync(title, cancel?.Text, destroy?.Text, others);
            buttons.FirstOrDefault(b => b.Text == pressed)?.PressButton();
        }

        // Dialogs are shown from the main thread; callers may be on any thread.
        private static Task<T> ShowAsync<T>(Func<Page, Task<T>> show)
        {
            Task<T> Show()
            {
                var page = Application.Current?.MainPage;
                return page == null ? Task.FromResult(default(T)) : show(page);
            }

            return Device.IsInvokeRequired ? Device.InvokeOnMainThreadAsync(Show) : Show();
        }
    }
}
