using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.Effects
{
    /// <summary>
    /// Folder the web view may read local files from (used by iOS; inert on Android).
    /// </summary>
    public static class iOSWebViewEffectSettings
    {
        public static readonly BindableProperty ReadAccessUrlProperty =
            BindableProperty.CreateAttached("ReadAccessUrl", typeof(string), typeof(iOSWebViewEffectSettings), null);

        public static string GetReadAccessUrl(BindableObject view)
        {
            return (string)view.GetValue(ReadAccessUrlProperty);
        }

        public static void SetReadAccessUrl(BindableObject view, string value)
        {
            view.SetValue(ReadAccessUrlProperty, value);
        }
    }
}
