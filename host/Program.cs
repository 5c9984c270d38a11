// The start: does the Unity player's part (scenes, frames, the device's screen and touch) for the game's scripts.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameHost
{
    public static bool showLog;

    // The player's set-up: folders, the scenes' root objects, then the boot scene "Intro".
    static string device;
    static bool restart;

    public static void Start(string saveFolder)
    {
        device = saveFolder;
        PhotonNetwork.Disconnect();   // a game before this one on the host has ended, and its Photon connection with it
        EngineLoop.Reset();
        Directory.CreateDirectory(saveFolder);
        Application.persistentDataPath = saveFolder;
        PlayerPrefs.Folder = saveFolder;
        EngineLoop.DataFolder = FindDataFolder();
        EngineLoop.RegisterScene("Intro", () =>
        {
            Root("Main Camera", typeof(Camera));
            Root("PlayerDataManager", typeof(PlayerDataManager), typeof(BattleNetworkManager), typeof(CloudscriptHandler),
                typeof(ChatGlobalManager), typeof(AssetBundleManager), typeof(NetworkCustomManager), typeof(FirebaseDataManager),
                typeof(HelpshiftManager));
            Root("BlockingOverlay", typeof(BlockingOverlay)).GetComponent<BlockingOverlay>().dontDestroy = true;
            Root("TouchInputManager", typeof(TouchInputManager));
            Root("LoginManager", typeof(LoginManager));
        });
        EngineLoop.RegisterScene("GameMenu", () =>
        {
            Root("Main Camera", typeof(Camera));
            Root("SearchOpponentManager", typeof(PhotonView), typeof(SearchOpponentManager));
            Root("MainMenuButtons", typeof(MainMenuButtons));
            Root("MenuAnimController", typeof(MenuAnimController));
            Root("Reporter", typeof(Reporter));
            Root("GameMenuManager", typeof(GameMenuManager));
        });
        EngineLoop.RegisterScene("Battle", () =>
        {
            Root("Main Camera", typeof(Camera));
            Root("BattleCommsManager", typeof(PhotonView), typeof(BattleCommsManager));
            Root("BattleManager", typeof(BattleManager));
            Root("Reporter", typeof(Reporter));
        });
        SceneManager.LoadScene("Intro");
    }

    static GameObject Root(string name, params Type[] components)
    {
        GameObject go = new GameObject(name);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    // The repo's data/ folder: the first parent of the program's folder that holds data/ beside Game.csproj.
    static string FindDataFolder()
    {
        for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            if (File.Exists(Path.Combine(d.FullName, "Game.csproj")) && Directory.Exists(Path.Combine(d.FullName, "data")))
                return Path.Combine(d.FullName, "data");
        throw new DirectoryNotFoundException("no data/ folder beside Game.csproj above " + AppContext.BaseDirectory);
    }

    public static void Wait(float seconds)
    {
        for (double end = Time.time + seconds - 1e-4; Time.time < end;) Frame();
    }

    static void Frame()
    {
        EngineLoop.Step();
        if (showLog) Debug.unityLogger.logEnabled = true;
    }

    // An active object by path ("A/B/C", the end of a path) or by name.
    // NAME#N: the Nth of the objects that NAME matches (cards of a hand share one name).
    public static GameObject Find(string name)
    {
        int hash = name.LastIndexOf('#'), n = 1;
        if (hash > 0 && int.TryParse(name.Substring(hash + 1), out n)) name = name.Substring(0, hash);
        Transform[] all = UnityEngine.Object.FindObjectsOfType<Transform>();
        Transform[] found = all.Where(t => PathOf(t) == name || PathOf(t).EndsWith("/" + name)).ToArray();
        if (found.Length == 0) found = all.Where(t => t.name == name).ToArray();
        return found.ElementAtOrDefault(n - 1)?.gameObject;
    }

    static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

    static Vector3 ScreenPoint(string target)
    {
        string[] xy = target.Split(',');
        if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
            return new Vector3(x, y, 0f);
        GameObject go = Find(target) ?? throw new ArgumentException("no active object " + target);
        Collider2D c = go.GetComponent<Collider2D>();
        Vector3 world = go.transform.position + (c != null ? (Vector3)c.offset : Vector3.zero);
        Vector3 p = Camera.main.WorldToScreenPoint(world);
        return new Vector3(p.x, p.y, 0f);
    }

    // Press on a point, move there in steps a frame apart, release: the game's TouchInputManager makes the touch messages.
    public static void Drag(string from, string to)
    {
        Vector3 a = ScreenPoint(from), b = ScreenPoint(to);
        Input.SetPointer(a, true);
        Frame();
        for (int i = 1; i <= 5; i++)
        {
            Input.SetPointer(a + (b - a) * (i / 5f), true);
            Frame();
        }
        Input.SetPointer(b, false);
        Frame();
    }

    public static void Tap(string name) => Drag(name, name);

    // Press on the object, keep the finger there for that much game time, release: a long touch.
    // Returns the screen as it was while held.
    public static string Hold(string name, float seconds)
    {
        Vector3 at = ScreenPoint(name);
        Input.SetPointer(at, true);
        Wait(seconds);
        string held = Screen();
        Input.SetPointer(at, false);
        Frame();
        return held;
    }

    // Why a touch on the named object would not reach it: no collider of its own there, or another one on top.
    public static string Untouchable(string name)
    {
        GameObject go = Find(name);
        if (go == null) return null;
        if (go.GetComponent<Collider2D>() == null) return name + " has no Collider2D";
        Collider2D[] hits = new Collider2D[1];
        Vector3 world = Camera.main.ScreenToWorldPoint(ScreenPoint(name));
        if (Physics2D.OverlapPointNonAlloc(world, hits) > 0 && hits[0].gameObject != go) return name + " is covered by " + PathOf(hits[0].transform);
        return null;
    }

    public static void Type(string name, string text)
    {
        GameObject go = Find(name) ?? throw new ArgumentException("no active object " + name);
        TMP_InputField tmp = go.GetComponentInChildren<TMP_InputField>();
        UnityEngine.UI.InputField field = go.GetComponentInChildren<UnityEngine.UI.InputField>();
        if (tmp != null)
        {
            tmp.text = text;
            tmp.onEndEdit.Invoke(text);
        }
        else if (field != null) field.text = text;
        else throw new ArgumentException(name + " has no input field");
        Frame();
    }

    // The active objects, indented by hierarchy, with their texts.
    public static string Screen()
    {
        var sb = new System.Text.StringBuilder();
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null)) Print(t, 0, sb);
        return sb.ToString();
    }

    static void Print(Transform t, int depth, System.Text.StringBuilder sb)
    {
        I2.Loc.Localize term = t.GetComponent<I2.Loc.Localize>();
        string text = t.GetComponent<TMP_Text>()?.text ?? t.GetComponent<TMP_InputField>()?.text
            ?? t.GetComponent<UnityEngine.UI.InputField>()?.text
            ?? (term != null && term.Term != "" ? I2.Loc.LocalizationManager.GetTranslation(term.Term) : null);
        sb.Append(' ', depth * 2).Append(t.name).Append(string.IsNullOrEmpty(text) ? "" : ": \"" + text + "\"").Append('\n');
        foreach (Transform child in t)
            if (child.gameObject.activeSelf) Print(child, depth + 1, sb);
    }

    // One typed command; false on quit.
    public static bool Command(string line, TextWriter output)
    {
        string[] w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#")) return true;
        try
        {
            switch (w[0])
            {
                case "tap":
                case "drag":
                case "hold":
                    string target = w[0] == "tap" ? string.Join(" ", w.Skip(1)) : w[1];
                    string why = Untouchable(target);
                    if (why != null) output.WriteLine("? " + why);
                    if (w[0] == "tap") Tap(target);
                    else if (w[0] == "hold") output.Write(Hold(w[1], float.Parse(w[2], CultureInfo.InvariantCulture)));
                    else Drag(w[1], w[2]);
                    break;
                case "type": Type(w[1], w.Length > 2 ? w[2] : ""); break;
                case "wait": Wait(float.Parse(w[1], CultureInfo.InvariantCulture)); break;
                case "screen": output.Write(Screen()); break;
                case "where": Vector3 at = ScreenPoint(string.Join(" ", w.Skip(1))); output.WriteLine(at.x.ToString("0", CultureInfo.InvariantCulture) + "," + at.y.ToString("0", CultureInfo.InvariantCulture)); break;
                case "back": Input.SetKey(KeyCode.Escape, true); Frame(); Input.SetKey(KeyCode.Escape, false); Frame(); break;   // the device's back key
                case "restart": restart = true; return false;   // the app closed and opened again (Open)
                case "quit": return false;
                default: output.WriteLine("commands: tap NAME | drag NAME TO | hold NAME SECONDS | type NAME TEXT | wait SECONDS | screen | where NAME | back | restart | quit"); break;
            }
        }
        catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
        {
            output.WriteLine("? " + e.Message);
        }
        return true;
    }

    // dotnet run --project host [--log] [--save FOLDER] [--server FOLDER] [--link URL] [COMMAND-FILE]
    public static void Main(string[] args)
    {
        string save = Path.Combine(Path.GetTempPath(), "cardgame-host"), server = Path.Combine(Path.GetTempPath(), "cardgame-server");
        TextReader input = Console.In;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--log") showLog = true;
            else if (args[i] == "--save") save = args[++i];
            else if (args[i] == "--server") server = args[++i];
            else if (args[i] == "--link") Application.absoluteURL = args[++i];   // the game opened from a link
            else input = File.OpenText(args[i]);
        }
        Open(save, server, showLog, input);
    }

    // The app opened on the device, also again after a restart (in a new process: NewProcess); the commands run until quit.
    public static void Open(string save, string server, bool log, TextReader input)
    {
        showLog = log;
        ServerFolder.Use(server);
        Application.OpenBrowser = url => Console.WriteLine("browser: " + url);   // the device opens the address in its browser
        NativeShare.OpenShareSheet = (text, file) => Console.WriteLine("share: " + text + " " + file);   // and its share sheet
        Start(save);
        Frame();
        string line;
        while (!Application.QuitRequested && (line = input.ReadLine()) != null && Command(line, Console.Out)) { }
        if (Application.QuitRequested || restart) EngineLoop.Quit();   // the game quit, or the app closes: the player ends
        if (restart) NewProcess.Open(save, server, log, input);
    }
}
