// Stand-in for Prism.Core (Prism.Ioc): registrations made by the app and the platform head.
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        IContainerRegistry RegisterSingleton<T>();

        IContainerRegistry RegisterInstance(Type type, object instance);
        IContainerRegistry RegisterInstance<T>(T instance);

        // The page is found under its type name unless a name is given; its view model by
        // convention (Views.XPage -> ViewModels.XPageViewModel).
        IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page;
    }
}
