// Stand-in for the UniAndroidPermission plugin (global namespace; not the real plugin code): every permission is granted.
using System;

public enum AndroidPermission
{
    WRITE_EXTERNAL_STORAGE
}

public static class UniAndroidPermission
{
    public static bool IsPermitted(AndroidPermission permission)
    {
        return true;
    }

    public static void RequestPremission(AndroidPermission permission, Action onAllow = null, Action onDeny = null, Action onDenyAndNeverAskAgain = null)
    {
        if (onAllow != null) onAllow();
    }
}
