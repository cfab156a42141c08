// Stand-in for Prism.Forms (Prism.Navigation): the outcome of a navigation; failures are reported here, not thrown.
namespace Prism.Navigation
{
    public interface INavigationResult
    {
        bool Success { get; }

        Exception Exception { get; }
    }

    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }

        public Exception Exception { get; set; }
    }
}
