// Stand-in for Prism.Forms: the platform head's own registrations, run before the app's.
using Prism.Ioc;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}
