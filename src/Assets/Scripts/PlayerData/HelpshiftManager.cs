using System;
using System.Collections.Generic;
using Helpshift;
using UnityEngine;

// The game's support desk (Helpshift): FAQ, support notifications and push registration, through the Helpshift SDK.
public class HelpshiftManager : MonoBehaviour, IHelpshiftEventsListener
{
    private const string platformId = "HELPSHIFT_PLATFORM_ID";
    private const string domainName = "HELPSHIFT_DOMAIN";

    public bool notifyIcon;
    public Action notificationChanged;

    public void Setup()
    {
        HelpshiftSdk.GetInstance().Install(platformId, domainName);
        HelpshiftSdk.GetInstance().SetHelpshiftEventsListener(this);
        HelpshiftSdk.GetInstance().RequestUnreadMessageCount(true);
    }

    // False when the FAQ can't be shown.
    public bool ShowFAQ()
    {
        return HelpshiftSdk.GetInstance().ShowFAQs();
    }

    public void RegisterPush(string pushToken)
    {
        HelpshiftSdk.GetInstance().RegisterPushToken(pushToken);
    }

    public void QuitApplication()
    {
    }

    // Unread support messages light the notification icon.
    public void HandleHelpshiftEvent(string eventName, Dictionary<string, object> eventData)
    {
        if (eventName == HelpshiftEvent.RECEIVED_UNREAD_MESSAGE_COUNT)
        {
            notifyIcon = Convert.ToInt32(eventData[HelpshiftEvent.DATA_MESSAGE_COUNT]) > 0;
            if (notificationChanged != null)
            {
                notificationChanged();
            }
        }
    }
}
