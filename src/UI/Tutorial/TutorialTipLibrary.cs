/*
 * Holds the intro tip: a text key looked up through I2 Localization with no empty-key check, and a
 * sound.
 */
using I2.Loc;
using UnityEngine;

public class TutorialTipLibrary : ScriptableObject
{
    public TipEntry introTip;

    [System.Serializable]
    public class TipEntry
    {
        public string textReference;
        public SoundAsset tipSound;

        public string GetLocalizedText()
        {
            return LocalizationManager.GetTranslation(textReference);
        }
    }
}
