/// <summary>
/// Three store kinds: Main explicitly zero, then Daily and Special.
/// </summary>
public enum StoreBuyType {
    Main = 0,
    Daily,
    Special
}
