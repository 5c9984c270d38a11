using UnityEngine;
using UnityEngine.Purchasing;
[System.Serializable]
public class ItemData
{
    // Fields
    public ShopItemCategory itemCategory;
    public Sprite itemSprite;   // this one is null for cards and cosmetics
    public RawCardScript individualCard;
    public CosmeticItem cosmeticItem;
    public CrateContainerItem basicCrateItem;
    public DeckItem deckItem;
    public int itemQuantity = 1;
    public string storeId;  //Id of: item, cosmetic, basic crate
    public string inAppPurchaseId;  //Id of IAP
    public bool realMoneyFlag;
    public bool isSpecialOffer;
    public int gemsPrice;
    public float moneyPrice;
}
