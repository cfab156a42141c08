// Stand-in for Akavache's IBlobCache and ISecureBlobCache: the cache operations the app calls, as observables.
using System.Reactive;

namespace Akavache
{
    public interface IBlobCache
    {
        IObservable<T> GetObject<T>(string key);

        IObservable<Unit> InsertObject<T>(string key, T value);

        IObservable<Unit> Invalidate(string key);

        IObservable<Unit> Flush();
    }

    public interface ISecureBlobCache : IBlobCache
    {
    }
}
