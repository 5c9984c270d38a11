// Stand-in for a native share plugin (NativeShare; global namespace; not the real plugin code): hands a message and a file to the device's share sheet.
public static class NativeShare
{
    // Stand-in only: what was last shared; the host shows the device's share sheet (OpenShareSheet).
    public static string LastSharedText;
    public static System.Action<string, string> OpenShareSheet;

    public static void Share(string body, string filePath) { LastSharedText = body; OpenShareSheet?.Invoke(body, filePath); }
}
