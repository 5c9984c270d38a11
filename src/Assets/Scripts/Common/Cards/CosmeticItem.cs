/*
 * Marks itself as a cosmetic on creation, replacing the base class's default of card.
 */
using UnityEngine;

public class CosmeticItem : ObtainableItem
{
    public CosmeticType type;
    public int cosmeticNumber;
    public Sprite cosmeticSprite;
    public string associatedWarlord;
    public ChatMessage associatedWarlordChatNumber;

    public CosmeticItem()
    {
        itemType = ObtainableItemType.cosmetic;
    }
}
