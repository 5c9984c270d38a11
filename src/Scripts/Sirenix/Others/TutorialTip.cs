using UnityEngine;

// A tip shown to the player; its text is the English source of the "Tips/<uniqueId>" term.
public class TutorialTip : ScriptableObject
{
    public string uniqueId;
    public string tipText;
}
