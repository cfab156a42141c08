// Stand-in for FFImageLoading.Forms' CachedImage: a plain Xamarin.Forms Image (Source, Aspect) with the extra settings the XAML sets, which do nothing.
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        // XAML adds its transformations to this list.
        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();
    }
}
