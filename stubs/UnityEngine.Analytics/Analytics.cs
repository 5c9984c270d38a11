// Stand-in for Unity Analytics (UnityEngine.Analytics.Analytics; accepts the events and sends nothing; not the real Unity code).
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
        }

        public static void Transaction(string productId, decimal amount, string currency)
        {
        }
    }
}
