// Stand-in for Firebase Analytics (Firebase.Analytics; not the real Firebase code): accepts the events and sends nothing.
namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string parameterName, string parameterValue)
        {
        }

        public Parameter(string parameterName, double parameterValue)
        {
        }
    }

    public static class FirebaseAnalytics
    {
        public static string EventEcommercePurchase => "ecommerce_purchase";

        public static void SetUserId(string userId)
        {
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
        }
    }
}
