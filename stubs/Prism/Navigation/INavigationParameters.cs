// Stand-in for Prism.Forms (Prism.Navigation): the parameters carried by one navigation, by reference.
using System.Collections;

namespace Prism.Navigation
{
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        int Count { get; }

        IEnumerable<string> Keys { get; }

        object this[string key] { get; }

        void Add(string key, object value);

        bool ContainsKey(string key);

        bool TryGetValue<T>(string key, out T value);
    }

    public class NavigationParameters : INavigationParameters
    {
        // Values are kept as given (never copied), in insertion order.
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public int Count => _entries.Count;

        public IEnumerable<string> Keys => _entries.Select(e => e.Key).ToArray();

        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in _entries)
            {
                if (entry.Key == key && entry.Value is T typed)
                {
                    value = typed;
                    return true;
                }
            }
            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
