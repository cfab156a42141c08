using System;
using System.Web;

namespace Tormenex.Mobile.Forms
{
    public static class Constants
    {
        public static class Backend
        {
            /// <summary>
            /// The backend (and game server) base URL, read from TORMENEX_BACKEND_URL at each use.
            /// </summary>
            public static string ApiBaseUrl => Environment.GetEnvironmentVariable("TORMENEX_BACKEND_URL") ?? "https://admin.backend.example";
            /// <summary>
            /// The file server base URL, read from TORMENEX_FILES_URL at each use.
            /// </summary>
            public static string FilesBaseUrl => Environment.GetEnvironmentVariable("TORMENEX_FILES_URL") ?? "https://files.example";
            public const string TenancyName = "Default";
            public const int TenantId = 1;
            public const int PackageFormatVersion = 4;
        }

        public static class Multiplayer
        {
            public const int BroadcastPort = 59099;
            public const int ListenerPort = 5000;
        }

        public const int LocalHttpServerPort = 59002;

        /// <summary>
        /// The backend URL is URL-encoded because it is passed as a query value to the bundled web
        /// app.
        /// </summary>
        public static Func<string, string> BaseWebViewUrl => endpoint => $"http://{endpoint}:{LocalHttpServerPort}/_resources/reactjs/index.html?backendApiBaseUrl={HttpUtility.UrlEncode(Backend.ApiBaseUrl)}&packageFormatVersion={Backend.PackageFormatVersion}";
        /// <summary>
        /// Evaluated once at type initialization, with the loopback address for the on-device
        /// server.
        /// </summary>
        public static string LocalWebViewUrl = BaseWebViewUrl("127.0.0.1");
        /// <summary>
        /// A mutable field, so the endpoint-to-URL mapping can be swapped at runtime; it defaults
        /// to BaseWebViewUrl.
        /// </summary>
        public static Func<string, string> WebViewUrl = endpoint => BaseWebViewUrl(endpoint);
    }
}
