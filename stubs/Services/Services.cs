// Stand-ins for the crash-report and analytics services (HockeyApp, Microsoft.Azure.Mobile):
// they record each call in Calls and send nothing.
using System;
using System.Collections.Generic;

namespace HockeyApp
{
    public static class MetricsManager
    {
        public static readonly List<string> Calls = new List<string>();

        public static void TrackEvent(string eventName)
        {
            lock (Calls) Calls.Add("TrackEvent " + eventName);
        }
    }
}

namespace HockeyApp.Android
{
    public static class CrashManager
    {
        public static void Register(global::Android.Content.Context context, string appId)
        {
            lock (HockeyApp.MetricsManager.Calls) HockeyApp.MetricsManager.Calls.Add("CrashManager.Register " + appId);
        }
    }
}

namespace HockeyApp.Android.Metrics
{
    public static class MetricsManager
    {
        public static void Register(global::Android.Content.Context context, global::Android.App.Application application, string appId)
        {
            lock (HockeyApp.MetricsManager.Calls) HockeyApp.MetricsManager.Calls.Add("MetricsManager.Register " + appId);
        }
    }
}

namespace Microsoft.Azure.Mobile
{
    public static class MobileCenter
    {
        public static readonly List<string> Calls = new List<string>();

        /// <summary>
        /// The services argument is ignored and only the secret is recorded, whereas
        /// MobileCenter.Start starts each service type passed to it.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            lock (Calls) Calls.Add("Start " + appSecret);
        }
    }
}

namespace Microsoft.Azure.Mobile.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// The properties are dropped; only the event name is recorded.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (MobileCenter.Calls) MobileCenter.Calls.Add("TrackEvent " + name);
        }
    }
}

namespace Microsoft.Azure.Mobile.Crashes
{
    public static class Crashes
    {
    }
}
