// Stand-in for Akavache's JsonSerializationMixin: GetOrCreateObject.
using System.Reactive.Linq;

namespace Akavache
{
    public static class JsonSerializationMixin
    {
        // Returns the stored value, or stores and returns the created one when the key is missing.
        public static IObservable<T> GetOrCreateObject<T>(this IBlobCache blobCache, string key, Func<T> fetchFunc)
        {
            return blobCache.GetObject<T>(key).Catch<T, KeyNotFoundException>(_ =>
            {
                var value = fetchFunc();
                return blobCache.InsertObject(key, value).Select(__ => value);
            });
        }
    }
}
