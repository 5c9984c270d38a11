// Stand-in for the Android LocalNotification plugin (global namespace; not the real plugin code): no notifications are shown here.
using UnityEngine;

public static class LocalNotification
{
    public static void SendNotification(int id, long delayMs, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", string soundName = null, string channel = "default")
    {
    }

    public static void CancelNotification(int id)
    {
    }
}
