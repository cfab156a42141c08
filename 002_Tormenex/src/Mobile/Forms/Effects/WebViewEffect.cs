using Xamarin.Forms;

namespace Tormenex.Mobile.Forms.Effects
{
    /// <summary>
    /// Resolves to the platform effect exported as "WebViewEffect" in the "Tormenex" group.
    /// </summary>
    public class WebViewEffect : RoutingEffect
    {
        public WebViewEffect() : base("Tormenex.WebViewEffect")
        {
        }
    }
}
