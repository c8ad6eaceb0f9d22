// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes (not served here): telemetry that records and sends nothing.
namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>Starts nothing: there is no telemetry service here.</summary>
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        /// <summary>The user's consent switch; nothing is recorded either way.</summary>
        public static Task SetEnabledAsync(bool enabled)
        {
            return Task.CompletedTask;
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        /// <summary>The user's consent switch; nothing is recorded either way.</summary>
        public static Task SetEnabledAsync(bool enabled)
        {
            return Task.CompletedTask;
        }
    }
}
