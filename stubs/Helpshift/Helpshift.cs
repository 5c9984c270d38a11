// Stand-in for the Helpshift SDK (Helpshift; not the vendor's code): the support desk can't be reached from here, so the FAQ screen does not open and no unread-message count arrives.
using System.Collections.Generic;

namespace Helpshift
{
    public interface IHelpshiftEventsListener
    {
        void HandleHelpshiftEvent(string eventName, Dictionary<string, object> eventData);
    }

    public static class HelpshiftEvent
    {
        public const string RECEIVED_UNREAD_MESSAGE_COUNT = "receivedUnreadMessageCount";
        public const string DATA_MESSAGE_COUNT = "count";
    }

    public class HelpshiftSdk
    {
        private static readonly HelpshiftSdk instance = new HelpshiftSdk();

        public static HelpshiftSdk GetInstance()
        {
            return instance;
        }

        public void Install(string platformId, string domainName)
        {
        }

        public void SetHelpshiftEventsListener(IHelpshiftEventsListener listener)
        {
        }

        // Whether the FAQ screen opened: its content comes from the desk.
        public bool ShowFAQs()
        {
            return false;
        }

        public void RegisterPushToken(string deviceToken)
        {
        }

        // The count comes from the desk, so the listener never hears it.
        public void RequestUnreadMessageCount(bool shouldFetchFromServer)
        {
        }
    }
}
