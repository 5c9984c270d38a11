// Stand-in for the Android DisableSystemUI snippet (global namespace; not the real plugin code): there is no navigation bar to hide here.
public static class DisableSystemUI
{
    public static void DisableNavUI()
    {
    }
}
