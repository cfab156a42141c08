// Stand-in for Microsoft.AppCenter: Start and LogLevel, with no telemetry sent anywhere.
namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6,
        Assert = 7,
        None = 99
    }

    public static class AppCenter
    {
        public static LogLevel LogLevel { get; set; } = LogLevel.Assert;

        // Nothing to start: the services are only named.
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}
