/*
 * A turn's list of scripted actions, with its two turn flags.
 */
using System.Collections.Generic;

[System.Serializable]
public class TurnScriptedData
{
    public bool scriptedTurn;
    public bool dontDrawCard;
    public List<ScriptedAction> scriptedActions = new List<ScriptedAction>();
}
