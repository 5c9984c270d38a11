// Stand-in for the Unity-Logs-Viewer "Reporter" component (global namespace; not the real plugin code).
using UnityEngine;

public class Reporter : MonoBehaviour
{
    public bool openedExternally;
}
