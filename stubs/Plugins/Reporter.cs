// Stand-in for the Unity-Logs-Viewer "Reporter" component (global namespace; not the real plugin code).
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

// Keeps the game's log (Application.logMessageReceived) from its first object on, over scenes as the plugin's own object lives on;
// once opened (openedExternally), shows the latest lines on a text of its own.
public class Reporter : MonoBehaviour
{
    const int Lines = 20;
    static readonly List<string> logs = new List<string>();

    public bool openedExternally;
    TextMeshPro shown;

    static Reporter() => Application.logMessageReceived += (condition, stackTrace, type) => logs.Add(type == LogType.Log ? condition : type + ": " + condition);

    void Update()
    {
        if (!openedExternally) return;
        if (shown == null) (shown = new GameObject("logs").AddComponent<TextMeshPro>()).transform.SetParent(transform);
        shown.text = string.Join("\n", logs.GetRange(Math.Max(0, logs.Count - Lines), Math.Min(Lines, logs.Count)));
    }
}
