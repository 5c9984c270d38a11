// Stand-in for a native share plugin (NativeShare; global namespace; not the real plugin code): hands a message and a file to the device's share sheet.
public static class NativeShare
{
    // Stand-in only: the device's share sheet, which the host shows.
    public static System.Action<string, string> OpenShareSheet;

    public static void Share(string body, string filePath) => OpenShareSheet?.Invoke(body, filePath);
}
