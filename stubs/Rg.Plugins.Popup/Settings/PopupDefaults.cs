// Stand-in for Rg.Plugins.Popup: default values of the popup page settings.
namespace Rg.Plugins.Popup.Settings
{
    public static class PopupDefaults
    {
        public const bool CloseWhenBackgroundIsClicked = true;
    }
}
