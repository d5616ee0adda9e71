// Stand-in for Microsoft.AppCenter (analytics and crash reporting service): plain, it records nothing.
using System;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name)
        {
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public enum UserConfirmation { DontSend, Send, AlwaysSend }

    public static class Crashes
    {
        public static void NotifyUserConfirmation(UserConfirmation confirmation)
        {
        }

        /// <summary>
        /// Always false in this stub; the real call reports whether crash reporting is currently
        /// enabled.
        /// </summary>
        public static Task<bool> IsEnabledAsync() => Task.FromResult(false);

        public static void TrackError(Exception exception)
        {
        }
    }
}
