/*
 * Lets a scene screen's view model react when shown or hidden.
 */
namespace Tormenex.Mobile.Forms.ViewModels
{
    public interface IGameSceneScreenViewModel
    {
        void OnAppearing();

        void OnDisappearing();
    }
}
