// Stand-in for FFImageLoading's FFImageLoading.Work.ITransformation: the element type of CachedImage.Transformations (nothing is transformed here).
namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }
}
