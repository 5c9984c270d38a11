// Stand-in for the Adjust Unity SDK (com.adjust.sdk; not the real Adjust code): accepts the calls and tracks nothing.
using System;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Production
    }

    public enum AdjustLogLevel
    {
        Error
    }

    public class AdjustConfig
    {
        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
        }

        public void setLogLevel(AdjustLogLevel logLevel)
        {
        }

        public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChangedDelegate, string sceneName = "Adjust")
        {
        }
    }

    public class AdjustEvent
    {
        public AdjustEvent(string eventToken)
        {
        }

        public void setRevenue(double amount, string currency)
        {
        }
    }

    public class AdjustAttribution
    {
        public string trackerToken { get; set; }
        public string trackerName { get; set; }
        public string network { get; set; }
        public string campaign { get; set; }
        public string adgroup { get; set; }
        public string creative { get; set; }
    }

    public static class Adjust
    {
        public static void start(AdjustConfig adjustConfig)
        {
        }

        /// <summary>
        /// Does nothing in this stub, unlike the Adjust SDK, which sends the event and any revenue
        /// to Adjust.
        /// </summary>
        public static void trackEvent(AdjustEvent adjustEvent)
        {
        }
    }
}
