using UnityEngine;

// Base of every item a player can own: cards (RawCardScript), cosmetics, currencies.
public class ObtainableItem : ScriptableObject
{
    public string uniqueId;
    public ObtainableItemType itemType = ObtainableItemType.card;
    public CardArmy cardArmy;
    public int cardRarity;
    public CardExpansionType expansionPack;
}
