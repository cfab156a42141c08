// Stand-in for Prism.Core (Prism.Ioc): resolution from the application's container.
namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);

        // Each (Type, Instance) pair replaces that dependency in the whole resolved graph.
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);

        T Resolve<T>();
    }
}
