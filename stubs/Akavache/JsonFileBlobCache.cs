// Stand-in for Akavache's persistent secure cache: values kept as JSON in one file, written at each change.
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;

namespace Akavache
{
    internal class JsonFileBlobCache : ISecureBlobCache
    {
        // Own settings, independent of the app's JsonConvert.DefaultSettings; offsets of dates are kept.
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.DateTimeOffset,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind
        };

        private readonly object _lock = new object();
        private readonly string _filePath;
        // Key -> value serialized as JSON.
        private readonly Dictionary<string, string> _values;

        public JsonFileBlobCache(string filePath)
        {
            _filePath = filePath;
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            _values = File.Exists(filePath)
                ? Deserialize<Dictionary<string, string>>(File.ReadAllText(filePath)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        public IObservable<T> GetObject<T>(string key)
        {
            return Run(() =>
            {
                string json;
                lock (_lock)
                {
                    if (!_values.TryGetValue(key, out json))
                    {
                        throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
                    }
                }

                return Deserialize<T>(json);
            });
        }

        public IObservable<Unit> InsertObject<T>(string key, T value)
        {
            return Run(() =>
            {
                var json = Serialize(value);
                lock (_lock)
                {
                    _values[key] = json;
                    Save();
                }

                return Unit.Default;
            });
        }

        public IObservable<Unit> Invalidate(string key)
        {
            return Run(() =>
            {
                lock (_lock)
                {
                    if (_values.Remove(key))
                    {
                        Save();
                    }
                }

                return Unit.Default;
            });
        }

        // Every change is already on disk, so there is nothing left to write (and nothing to wait for).
        public IObservable<Unit> Flush()
        {
            return Observable.Return(Unit.Default);
        }

        // Runs the work now, on the calling thread, and hands back its result or its error.
        private static IObservable<T> Run<T>(Func<T> work)
        {
            try
            {
                return Observable.Return(work());
            }
            catch (Exception ex)
            {
                return Observable.Throw<T>(ex);
            }
        }

        // Written to a temporary file and moved over the old one, so a crash never leaves half a file.
        private void Save()
        {
            var tempPath = _filePath + ".tmp";
            File.WriteAllText(tempPath, Serialize(_values));
            File.Move(tempPath, _filePath, true);
        }

        private static string Serialize<T>(T value)
        {
            using var writer = new StringWriter();
            JsonSerializer.Create(s_settings).Serialize(writer, value, typeof(T));
            return writer.ToString();
        }

        private static T Deserialize<T>(string json)
        {
            using var reader = new JsonTextReader(new StringReader(json));
            return JsonSerializer.Create(s_settings).Deserialize<T>(reader);
        }
    }
}
