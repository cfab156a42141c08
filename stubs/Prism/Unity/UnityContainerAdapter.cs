// Stand-in for Prism.Unity.Forms: Prism's container registry and provider over the Unity container.
using Prism.Ioc;
using Prism.Navigation;
using Unity;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism.Unity
{
    public class UnityContainerAdapter : IContainerRegistry, IContainerProvider
    {
        public UnityContainerAdapter(IUnityContainer container)
        {
            Instance = container;
        }

        public IUnityContainer Instance { get; }

        internal PageRegistry Pages { get; } = new PageRegistry();

        public IContainerRegistry Register(Type from, Type to)
        {
            Instance.RegisterType(from, to);
            return this;
        }

        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom
            => Register(typeof(TFrom), typeof(TTo));

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            Instance.RegisterSingleton(from, to);
            return this;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
            => RegisterSingleton(typeof(TFrom), typeof(TTo));

        public IContainerRegistry RegisterSingleton<T>()
            => RegisterSingleton(typeof(T), typeof(T));

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, instance);
            return this;
        }

        public IContainerRegistry RegisterInstance<T>(T instance)
            => RegisterInstance(typeof(T), instance);

        public IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page
        {
            Pages.Register(name, typeof(TView));
            return this;
        }

        public object Resolve(Type type)
            => Instance.Resolve(type);

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters)
            => Instance.Resolve(type, parameters.Select(p => (ResolverOverride)new DependencyOverride(p.Type, p.Instance)).ToArray());

        public T Resolve<T>()
            => (T)Resolve(typeof(T));

        // A navigation service bound to no page, for the application and for services.
        internal INavigationService CreateNavigationService()
            => new PageNavigationService(this, Pages, null);
    }
}
