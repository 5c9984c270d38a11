/*
 * One tutorial step, holding the actions it concerns, a text key, tip parameters, waits and a
 * sound.
 */
using System.Collections.Generic;
using I2.Loc;

[System.Serializable]
public class ScriptedAction
{
    public bool playerAction;
    public List<ScriptedActionData> scriptedActionData = new List<ScriptedActionData>();
    public string textReference;
    public TutorialTipParams smallTipParams;
    public float waitBefore;
    public float waitAfter;
    public SoundAsset sound;

    public string GetTextReference()
    {
        return textReference;
    }

    public string GetLocalizedText()
    {
        // A null or empty key gives an empty string without asking the LocalizationManager.
        return string.IsNullOrEmpty(textReference) ? "" : LocalizationManager.GetTranslation(textReference);
    }
}
