// Stand-in for ZXing.Net.Mobile.Forms' ZXingDefaultOverlay: the scanner overlay, with nothing drawn.
using Xamarin.Forms;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingDefaultOverlay : Grid
    {
        public delegate void FlashButtonClickedDelegate(Button sender, EventArgs e);

        public static readonly BindableProperty ShowFlashButtonProperty =
            BindableProperty.Create(nameof(ShowFlashButton), typeof(bool), typeof(ZXingDefaultOverlay), false);

        // Named by ScanCodePage's code-behind; nothing raises it here (there is no flash button).
        public event FlashButtonClickedDelegate FlashButtonClicked;

        public bool ShowFlashButton
        {
            get => (bool)GetValue(ShowFlashButtonProperty);
            set => SetValue(ShowFlashButtonProperty, value);
        }
    }
}
