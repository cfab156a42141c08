using Prism.Navigation;

namespace Tormenex.Mobile.Forms.Navigation
{
    /// <summary>
    /// Base of the typed Input and Output objects passed between pages. The object travels inside
    /// the Prism parameters by reference, so a page can write results (such as a Task) into the
    /// Input that its caller still holds.
    /// </summary>
    public class NavigationData
    {
        /// <summary>
        /// Wraps this very instance (never a copy) in navigation parameters, under a key made from
        /// its exact type.
        /// </summary>
        public INavigationParameters AsPrism()
        {
            var parameters = new NavigationParameters();
            parameters.Add(NavigationDataExtensions.KeyFor(GetType()), this);
            return parameters;
        }
    }

    public static class NavigationDataExtensions
    {
        /// <summary>
        /// True when the parameters carry an object of exactly type T.
        /// </summary>
        public static bool Is<T>(this INavigationParameters parameters) where T : NavigationData
        {
            return parameters.As<T>(out _);
        }

        /// <summary>
        /// Gives the object of exactly type T carried by the parameters; false (and null) when
        /// there is none, including for null or empty parameters.
        /// </summary>
        public static bool As<T>(this INavigationParameters parameters, out T value) where T : NavigationData
        {
            value = null;
            return parameters != null && parameters.TryGetValue(KeyFor(typeof(T)), out value);
        }

        // The full name tells apart the nested Input/Output classes of different view models.
        internal static string KeyFor(System.Type type)
        {
            return type.FullName;
        }
    }
}
