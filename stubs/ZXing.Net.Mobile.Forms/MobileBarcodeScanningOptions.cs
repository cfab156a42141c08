// Stand-in for ZXing.Net.Mobile's ZXing.Mobile.MobileBarcodeScanningOptions: the scanner options the app sets.
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        // Formats the scanner decodes; empty means any format.
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }
}
