// Stand-in for FFImageLoading.Transformations' BlurredTransformation: keeps its radius and blurs nothing.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class BlurredTransformation : ITransformation
    {
        public double Radius { get; set; }
    }
}
