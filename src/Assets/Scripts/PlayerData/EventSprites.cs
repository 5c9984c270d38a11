/*
 * Maps each EventBattleBg value to a background and a planet sprite name, and loads those sprites
 * by name from the "uibundle" asset bundle. SetBundlesManager has to come before any lookup,
 * because every load returns null until a manager is set. A lookup by value takes the first
 * matching entry in battleBgs, and a random pick draws only among the entries flagged
 * randomlyChosen.
 */
using System.Collections.Generic;
using UnityEngine;

// The battle backgrounds and event planets, loaded by name from the "uibundle" asset bundle.
public class EventSprites : ScriptableObject
{
    [System.Serializable]
    public class BattleBgData
    {
        public EventBattleBg bg;
        public string bgSpriteName;
        public string planetSpriteName;
        /// <summary>
        /// New entries take part in random picks unless this is turned off.
        /// </summary>
        public bool randomlyChosen = true;
    }

    public List<BattleBgData> battleBgs = new List<BattleBgData>();
    private AssetBundleManager bundlesManager;

    public void SetBundlesManager(AssetBundleManager manager)
    {
        bundlesManager = manager;
    }

    public Sprite GetBgSprite(EventBattleBg bg)
    {
        BattleBgData data = battleBgs.Find(x => x.bg == bg);
        return data != null ? LoadSprite(data.bgSpriteName) : null;
    }

    public Sprite GetPlanetSprite(EventBattleBg bg)
    {
        BattleBgData data = battleBgs.Find(x => x.bg == bg);
        return data != null ? LoadSprite(data.planetSpriteName) : null;
    }

    // Both players of a match draw the same background from the match's shared random numbers.
    public Sprite GetRandomBgSprite(MatchData matchData)
    {
        List<BattleBgData> choices = battleBgs.FindAll(x => x.randomlyChosen);
        if (choices.Count == 0)
        {
            return null;
        }
        return LoadSprite(choices[matchData.GetRandomInt(0, choices.Count)].bgSpriteName);
    }

    private Sprite LoadSprite(string spriteName)
    {
        AssetBundle bundle;
        // A missing manager, an empty sprite name or a "uibundle" that isn't loaded all give null
        // rather than an exception.
        if (bundlesManager == null || string.IsNullOrEmpty(spriteName) || !bundlesManager.assetBundleLinks.TryGetValue("uibundle", out bundle))
        {
            return null;
        }
        return bundle.LoadAsset<Sprite>(spriteName);
    }
}
