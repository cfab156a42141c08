// Stand-in for Prism.Core (Prism.AppModel): told when the application sleeps and resumes.
namespace Prism.AppModel
{
    public interface IApplicationLifecycleAware
    {
        void OnResume();

        void OnSleep();
    }
}
