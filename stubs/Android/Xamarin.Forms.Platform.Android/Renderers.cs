// Stand-in for the renderer and effect bases of Xamarin.Forms.Platform.Android, and the web view renderer
// with its Forms web clients. A renderer holds its native control; nothing is drawn, and the web view
// prints each script that the app runs in it.
using Android.Content;
using Android.Runtime;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        /// <summary>
        /// The old element is dropped in this stub, while the Xamarin.Forms class also keeps it as
        /// OldElement.
        /// </summary>
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) => NewElement = newElement;

        public TElement NewElement { get; }
    }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer, IEffectControlProvider
        where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
            if (element != null)
                ((IElementController)element).EffectControlProvider = this;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
                OnRegisterEffect(platformEffect);
        }

        protected virtual void OnRegisterEffect(PlatformEffect effect) => effect.SetContainer(this);
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View
        where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl() => null;

        protected void SetNativeControl(TNativeView control) => Control = control;

        protected override void OnRegisterEffect(PlatformEffect effect)
        {
            base.OnRegisterEffect(effect);
            effect.SetControl(Control);
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context) { }

        protected override global::Android.Webkit.WebView CreateNativeControl() => new global::Android.Webkit.WebView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                var webView = CreateNativeControl();
                webView.SetWebViewClient(new FormsWebViewClient(this));
                webView.SetWebChromeClient(new FormsWebChromeClient());
                SetNativeControl(webView);
                ((IWebViewController)e.NewElement).EvaluateJavaScriptRequested += script =>
                {
                    // Scripts are printed and never run in this stub, so each evaluation gives
                    // null, while the Xamarin.Forms renderer runs them in the native web view.
                    HostScreen.WriteLine("script: " + script);
                    return Task.FromResult<string>(null);
                };
            }
        }
    }

    public class FormsWebViewClient : global::Android.Webkit.WebViewClient
    {
        /// <summary>
        /// The renderer is ignored in this stub, so no navigation events reach the WebView, unlike
        /// the Xamarin.Forms client.
        /// </summary>
        public FormsWebViewClient(WebViewRenderer renderer) { }

        protected FormsWebViewClient(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public override void OnReceivedError(global::Android.Webkit.WebView view, global::Android.Webkit.IWebResourceRequest request, global::Android.Webkit.WebResourceError error)
        {
        }
    }

    public class FormsWebChromeClient : global::Android.Webkit.WebChromeClient
    {
    }
}
