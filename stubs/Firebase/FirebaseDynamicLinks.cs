// Stand-in for Firebase Dynamic Links (Firebase.DynamicLinks; not the real Firebase code): the link that opened the app
// (Application.absoluteURL, as the device hands it over) is received once, on the frame after the game listens.
using System;
using UnityEngine;

namespace Firebase.DynamicLinks
{
    public sealed class ReceivedDynamicLink
    {
        public Uri Url { get; internal set; }
    }

    public sealed class ReceivedDynamicLinkEventArgs : EventArgs
    {
        public ReceivedDynamicLink ReceivedDynamicLink { get; internal set; }
    }

    public static class DynamicLinks
    {
        static bool received;

        public static event EventHandler<ReceivedDynamicLinkEventArgs> DynamicLinkReceived
        {
            add
            {
                if (received || string.IsNullOrEmpty(Application.absoluteURL)) return;
                received = true;
                var link = new ReceivedDynamicLinkEventArgs { ReceivedDynamicLink = new ReceivedDynamicLink { Url = new Uri(Application.absoluteURL) } };
                EngineLoop.NextFrame(() => value(null, link));
            }
            remove { }
        }
    }
}
