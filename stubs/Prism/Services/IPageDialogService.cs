// Stand-in for Prism.Forms (Prism.Services): alerts and action sheets shown by view models.
namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);

        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);

        // Returns the text of the pressed button.
        Task<string> DisplayActionSheetAsync(string title, string cancelButton, string destroyButton, params string[] otherButtons);

        // Runs the action of the pressed button.
        Task DisplayActionSheetAsync(string title, params IActionSheetButton[] buttons);
    }
}
