// Stand-in for Prism.Forms (Prism.Navigation): the parameters carried by one navigation, by reference.
namespace Prism.Navigation
{
    public interface INavigationParameters
    {
        void Add(string key, object value);

        bool TryGetValue<T>(string key, out T value);
    }

    public class NavigationParameters : INavigationParameters
    {
        // Values are kept as given (never copied), in insertion order.
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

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
    }
}
