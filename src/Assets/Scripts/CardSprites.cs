/*
 * Each getter builds a lookup key from a fixed prefix and an enum value or number, then searches
 * the serialized list for an entry of exactly that name; a missing entry yields null rather than
 * an exception. Colours come from the rarity array, with white as the fallback.
 */
using System.Collections.Generic;
using UnityEngine;

// The sprites, colours and materials that dress a card, found by name (e.g. "Frame_Minion_2", "Army_SonsOfHorus").
public class CardSprites : ScriptableObject
{
    [System.Serializable]
    public class NamedSprite
    {
        public string name;
        public Sprite sprite;
    }

    /// <summary>
    /// Names are matched case-sensitively against the built keys; if two entries share a name,
    /// List.Find returns the first and the other is never used.
    /// </summary>
    public List<NamedSprite> sprites = new List<NamedSprite>();
    public Color[] rarityColors;

    public DelayedAsset loyalistCardback;
    public Sprite onSprite;
    public Sprite offSprite;
    public Sprite dummyMinionSprite;
    public Sprite dummySpellSprite;
    public Sprite nonAvailableCemeteryCard;
    public Sprite cardListBgCard;
    public Sprite cardListBgCardOrange;
    public Sprite cardListBgWarlord;
    public Sprite cosmeticBg;

    public Color cardPlayableColor = Color.green;
    public Color cardSelectedColor = Color.yellow;
    public Color validTargetColor = Color.red;
    public Material attackHealthFontMaterial;
    public Material greenFontMaterial;
    public Material redFontMaterial;

    /// <summary>
    /// Linear search on every call; a null entry in the list would throw, since the predicate reads
    /// its name.
    /// </summary>
    private Sprite Find(string spriteName)
    {
        NamedSprite found = sprites.Find(x => x.name == spriteName);
        return found != null ? found.sprite : null;
    }

    /// <summary>
    /// Enum values turn into their member names here, so renaming an enum member changes the key,
    /// and the asset's entry must be renamed to match.
    /// </summary>
    public Sprite GetCardFrameSprite(CardTypeOptions cardType, int rarity) { return Find("Frame_" + cardType + "_" + rarity); }
    public Sprite GetCardLightSprite(CardTypeOptions cardType, int rarity) { return Find("Light_" + cardType + "_" + rarity); }
    public Sprite GetFrameInPlaySprite(RawCardScript card) { return Find("FrameInPlay_" + card.cardType); }
    public Sprite GetLightInPlaySprite(CardScript card) { return Find("LightInPlay_" + card.cardType); }
    public Sprite GetIconHolder(RawCardScript card) { return Find("IconHolder_" + card.cardType); }
    public Sprite GetAbilityIconSprite(CardScript card) { return Find("AbilityIcon"); }
    public Sprite GetTraitIconSprite(DefinedTrait trait) { return Find("Trait_" + trait); }
    public Sprite GetCardOverSprite(RawCardScript card) { return GetCardOverSpriteArmy(card.cardArmy); }
    public Sprite GetCardOverSpriteArmy(CardArmy army) { return Find("Army_" + army); }
    public Sprite GetCardOverSpriteEventArmy(EventArmy army) { return Find("EventArmy_" + army); }
    public Sprite GetExpansionSprite(CardExpansionType expansion) { return Find("Expansion_" + expansion); }
    public Sprite GetCrateOverSpriteExpansion(CardExpansionType expansion) { return Find("CrateExpansion_" + expansion); }
    public Sprite GetCurrencyBg(CurrencyType currencyType, int amount) { return Find("Currency_" + currencyType); }

    /// <summary>
    /// Compares the two costs: base 3 and current 2 gives Cost_Lower, current 4 gives Cost_Higher,
    /// and equal costs give Cost.
    /// </summary>
    public Sprite GetCostHolderSprite(int baseCost, int currentCost)
    {
        return Find(currentCost < baseCost ? "Cost_Lower" : currentCost > baseCost ? "Cost_Higher" : "Cost");
    }

    /// <summary>
    /// Rarity indexes the array directly: with three colours, rarity 3 or -1 gets white, and so
    /// does any rarity when the array is null.
    /// </summary>
    public Color GetRarityColor(int rarity)
    {
        return rarityColors != null && rarity >= 0 && rarity < rarityColors.Length ? rarityColors[rarity] : Color.white;
    }
}
