using System;
using UnityEngine;

// The game's support desk (Helpshift): FAQ, support notifications and push registration.
// The Helpshift SDK is not part of this build, so there is no FAQ to show and no support notification arrives.
public class HelpshiftManager : MonoBehaviour
{
    public bool notifyIcon;
    public Action notificationChanged;

    public void Setup()
    {
        CustomDebug.Log("Helpshift setup: no Helpshift SDK in this build");
    }

    // False when the FAQ can't be shown.
    public bool ShowFAQ()
    {
        CustomDebug.Log("ShowFAQ: no Helpshift SDK in this build");
        return false;
    }

    public void RegisterPush(string pushToken)
    {
        CustomDebug.Log("Helpshift RegisterPush: no Helpshift SDK in this build");
    }

    public void QuitApplication()
    {
    }
}
