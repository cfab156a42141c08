/*
 * Lets a game scene screen react when shown or hidden.
 */
namespace Tormenex.Mobile.Forms.Controls.GameSceneScreens
{
    public interface IGameSceneScreen
    {
        void OnAppearing();

        void OnDisappearing();
    }
}
