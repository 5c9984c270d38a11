using UnityEngine;

// A prebuilt deck as sold in the shop.
public class DeckItem : ScriptableObject
{
    public string uniqueId;
    public PrebuiltDeck prebuiltDeckItem;
}
