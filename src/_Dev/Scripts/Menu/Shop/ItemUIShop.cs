/*
 * Drives one shop item button. Setup stores the item data, the owning tab and the index, then
 * fills in the name, image, price and crate or deck visuals. It also counts this crate's unopened
 * instances and sets whether the buy button looks inactive. Player data, the shop database,
 * sprites and the menu manager are all reached through the owning tab's manager, so Setup must run
 * before any other member. BuyItem either opens a pending crate through the tab or asks the tab to
 * buy the item, and canClick blocks repeated taps until Setup or RefreshButtonAvailableFromPrice
 * sets it again.
 */
using System;
using I2.Loc;
using UnityEngine;

public class ItemUIShop : MonoBehaviour
{
    public TMPro.TextMeshPro itemName;
    public SpriteRenderer itemImage;
    public SpriteRenderer itemArmyImage;
    public SpriteRenderer itemExpansionImage;

    public GameObject infoButton;
    public DelayedAsset infoTextPrefab;
    /// <summary>
    /// CreateInfoButtonText creates this on first use and reuses it for every later text update.
    /// </summary>
    [DelayedAssetType(typeof(TMPro.TextMeshPro))]
    private TMPro.TextMeshPro infoButtonText;
    
    public string infoTextTerm;

    public ClickButtonNavigationSwitchable buttonNormal;
    public TMPro.TextMeshPro priceText;
    public TMPro.TextMeshPro countText;

    public GameObject deckObjs;
    public SpriteRenderer deckHeroImg;
    public SpriteRenderer deckArmyImg;
    public TMPro.TextMeshPro deckArmyText;

    public GameObject specialOfferObj;

    private ShopTab shopTab;
    /// <summary>
    /// Number of entries in the player's to-open list whose item id matches this crate's unique id.
    /// While it is above zero, the button opens a crate instead of buying one.
    /// </summary>
    private int usesLeft;
    private int currentIndex;
    /// <summary>
    /// Built in SetGeneralInfo and written to priceText by SetItemTypeInfo.
    /// </summary>
    private string initialPrice;
    private bool canClick = true;

    public ItemData shopItemData;

    /// <summary>
    /// Holds the instance id of the last matching pending crate found, and is passed to the tab
    /// when opening.
    /// </summary>
    public string nextInstanceId = "";
    public int tier = 0;
    public CardArmy crateArmy = CardArmy.Neutral;
    public CardExpansionType crateExpansion = CardExpansionType.NoExpansion;

    /// <summary>
    /// These accessors all dereference shopTab, so they are valid only after Setup has assigned it.
    /// </summary>
    private ShopDatabase shopDatabase
    {
        get { return this.shopTab.manager.playerData.shopDatabase; }
    }

    private MenuSprites menuSprites
    {
        get { return this.shopTab.manager.manager.menuSprites; }
    }

    private CardSprites cardSprites
    {
        get { return this.shopTab.manager.manager.cardSprites; }
    }

    private PlayerDataManager playerData
    {
        get { return this.shopTab.manager.playerData; }
    }

    private GameMenuManager gameMenuManager
    {
        get { return this.shopTab.manager.manager; }
    }

    /// <summary>
    /// The order matters. SetGeneralInfo builds initialPrice before SetItemTypeInfo writes it out,
    /// SetAdditionalCrateInfo may then replace the price with the open label, and usesLeft must be
    /// counted before RefreshButtonAvailableFromPrice reads it.
    /// </summary>
    public void Setup(ItemData shopItemData, ShopTab shopTab, int index) {
        Debug.Log("Setup ItemShop with ShopItem " + shopItemData.storeId);
        this.shopItemData = shopItemData;
        this.shopTab = shopTab;
        this.currentIndex = index;
        canClick = true;

        SetGeneralInfo();
        SetItemTypeInfo();
        SetAdditionalCrateInfo();
        RefreshButtonAvailableFromPrice();
    }

    /// <summary>
    /// Sets all the information this button shares with the different types of content
    /// </summary>
    private void SetGeneralInfo()
    {
        if(specialOfferObj != null) {
            specialOfferObj.SetActive(shopItemData.isSpecialOffer);
        }

        // The name is chosen in this priority order: army crate, then expansion crate (neither
        // NoExpansion nor Default), then deck (left blank), then the store id term. A crate with
        // both an army and an expansion gets the legion name.
        if(shopItemData.itemCategory == ShopItemCategory.BasicCrate && shopItemData.basicCrateItem.crateItem.army != CardArmy.Neutral)
        {
            this.itemName.text = this.itemName.text = LocalizationManager.GetTranslation("MenuShop/Item/LegionCardsCrate").Replace("{0}", LocalizationManager.GetTranslation("MainMenu/Collection/ArmyName/" + shopItemData.basicCrateItem.crateItem.army.ToString()));
        }
        else if(shopItemData.itemCategory == ShopItemCategory.BasicCrate && shopItemData.basicCrateItem.crateItem.expansion != CardExpansionType.NoExpansion && shopItemData.basicCrateItem.crateItem.expansion != CardExpansionType.Default)
        {
            this.itemName.text = this.itemName.text = LocalizationManager.GetTranslation("MenuShop/Item/ExpansionCardsCrate").Replace("{0}", LocalizationManager.GetTranslation("MainMenu/General/ExpansionName/" + shopItemData.basicCrateItem.crateItem.expansion.ToString()));
        }
        else if(shopItemData.itemCategory == ShopItemCategory.DeckIAP)
        {
            this.itemName.text = string.Empty;
        }
        else
        {
            SupportMethods.SetTerm(this.itemName, "MenuShop/Item/" + shopItemData.storeId);

            // A "[special]" marker in the translated name also turns on the special offer badge,
            // and the marker is removed from the shown text.
            if(this.itemName.text.Contains("[special]")) {
                if(specialOfferObj != null) {
                    specialOfferObj.SetActive(true);
                }
                this.itemName.text = this.itemName.text.Replace("[special]", string.Empty);
            }
        }

        if(shopItemData.itemSprite != null && this.itemImage != null)
        {
            this.itemImage.sprite = shopItemData.itemSprite;
        }

        // Overlays and the info button start hidden, and SetItemTypeInfo turns on only the ones
        // this item needs.
        if(this.itemArmyImage != null)
        {
            this.itemArmyImage.gameObject.SetActive(false);
        }
        if(this.itemExpansionImage != null)
        {
            this.itemExpansionImage.gameObject.SetActive(false);
        }
        if(this.infoButton != null)
        {
            this.infoButton.SetActive(false);
        }

        SetButtonColor(shopItemData.realMoneyFlag);
        // For example, a gems price of 150 gives "   150 <sprite name=Gold>". A real-money item
        // shows the store price only when the database has its in-app id and that entry's in-app
        // item is not null.
        this.initialPrice = "   " + shopItemData.gemsPrice + " <sprite name=Gold>";
        if(shopItemData.realMoneyFlag && shopDatabase.allItems.ContainsKey(shopItemData.inAppPurchaseId) && shopDatabase.allItems[shopItemData.inAppPurchaseId].inAppItem != null)
        {
            this.initialPrice = shopDatabase.allItems[shopItemData.inAppPurchaseId].inAppItem.Price;
        }

        if(deckObjs != null) {
            deckObjs.SetActive(false);
        }
    }

    private void SetButtonColor(bool realMoneyFlag)
    {
        // Real-money items use one button color and all other items use the warp color.
        buttonNormal.SetButtonColor(realMoneyFlag ? gameMenuManager.menuSprites.realMoneyBuyColor : gameMenuManager.menuSprites.warpBuyColor);
    }

    private void SetItemTypeInfo()
    {
        priceText.text = initialPrice;

        switch(shopItemData.itemCategory)
        {
            case ShopItemCategory.BasicCrate:

                if (shopItemData.itemSprite !=null)
                {
                    // A crate with its own sprite keeps it unless it has an expansion, in which
                    // case the shared expansion crate sprite is used.
                    this.itemImage.sprite = shopItemData.basicCrateItem.crateItem.expansion == CardExpansionType.NoExpansion ? shopItemData.itemSprite : menuSprites.expansionCrateSprite;
                    this.crateExpansion = shopItemData.basicCrateItem.crateItem.expansion;

                    if(infoButton != null) {
                        CreateInfoButtonText(LocalizationManager.GetTranslation(this.infoTextTerm));
                    }
                }
                else if(shopItemData.basicCrateItem != null && this.itemImage != null)
                {
                    // The crate tier cast to int indexes the sprite array, so tier 2 uses
                    // crateSprites[2].
                    this.itemImage.sprite = menuSprites.crateSprites[(int)shopItemData.basicCrateItem.crateItem.tier];

                    if (shopItemData.basicCrateItem.crateItem.army != CardArmy.Neutral)
                    {
                        this.crateArmy = shopItemData.basicCrateItem.crateItem.army;
                        this.itemArmyImage.gameObject.SetActive(true);
                        this.itemArmyImage.sprite = cardSprites.GetCardOverSpriteArmy(this.crateArmy);

                        if(infoButton != null) {
                            CreateInfoButtonText(LocalizationManager.GetTranslation("MenuShop/ItemDescription/CardCrateLegion").Replace("{0}", LocalizationManager.GetTranslation("MainMenu/Collection/ArmyName/" + this.crateArmy.ToString())));
                        }
                    }

                    // This runs after the army block, and CreateInfoButtonText overwrites the
                    // text, so a crate with both an army and an expansion ends up with the
                    // expansion description.
                    if( shopItemData.basicCrateItem.crateItem.expansion != CardExpansionType.NoExpansion )
                    {
                        this.itemImage.sprite = menuSprites.expansionCrateSprite;
                        this.crateExpansion = shopItemData.basicCrateItem.crateItem.expansion;
                        this.itemExpansionImage.gameObject.SetActive(true);
                        this.itemExpansionImage.sprite = cardSprites.GetCrateOverSpriteExpansion(this.crateExpansion);

                        if(infoButton != null) {
                            CreateInfoButtonText(LocalizationManager.GetTranslation("MenuShop/ItemDescription/CardCrateExpansion").Replace("{0}", LocalizationManager.GetTranslation("MainMenu/General/ExpansionName/" + this.crateExpansion.ToString())));
                        }
                    }
                }

                this.countText.gameObject.SetActive(false);
                this.usesLeft = 0;

                
                // Every match increments usesLeft and overwrites nextInstanceId, so the last match
                // wins. For example, two entries with this crate's id give usesLeft 2 and the
                // second entry's instance id.
                if (playerData.crateContainerIdsToOpen.Count > 0)
                {
                    string crateItemId = shopItemData.basicCrateItem.uniqueId;

                    for (int i = 0; i < playerData.crateContainerIdsToOpen.Count; i++)
                    {
                        if (playerData.crateContainerIdsToOpen[i].itemId == crateItemId)
                        {
                            this.usesLeft++;
                            this.nextInstanceId = playerData.crateContainerIdsToOpen[i].instanceId;
                            this.tier = (int)shopItemData.basicCrateItem.crateItem.tier;
                        }
                    }
                }
                break;

            case ShopItemCategory.DeckIAP:
                // The main image is swapped for the deck hero sprite and the army overlay, and
                // "{0}" in the localized deck template is replaced by the localized army name.
                deckObjs.SetActive(true);
                this.itemImage.gameObject.SetActive(false);
                deckHeroImg.sprite = shopItemData.deckItem.prebuiltDeckItem.deckHero.cardSprite;
                deckArmyImg.sprite = this.shopTab.manager.cardSprites.GetCardOverSprite(shopItemData.deckItem.prebuiltDeckItem.deckHero);
                
                string legionDeckName = LocalizationManager.GetTranslation("MenuShop/Item/LegionDeckName");
                string legionName = LocalizationManager.GetTranslation("MainMenu/General/ArmyName/" + shopItemData.deckItem.prebuiltDeckItem.deckHero.cardArmy);
                
                CustomDebug.Log("legionDeckName " + legionDeckName + ", legionName " + legionName);
                deckArmyText.text = legionDeckName.Replace("{0}", legionName);
                break;
        }
    }

    /// <summary>
    /// Creates the game object to show the button text
    /// </summary>
    private void CreateInfoButtonText(string buttonText)
    {
        infoButton.SetActive(true);
        if(infoButtonText == null) {
            // The text object is built once: it is parented under the info button, positioned,
            // hidden, and set as the target of the button's ClickButtonInfo component when that
            // component exists.
            infoButtonText = Instantiate(infoTextPrefab.Load() as GameObject).GetComponent<TMPro.TextMeshPro>();
            infoButtonText.transform.SetParent(infoButton.transform);
            SetInfoTextSizeAndPosition();

            infoButtonText.gameObject.SetActive(false);
            ClickButtonInfo infoButtonScript = infoButton.GetComponent<ClickButtonInfo>();
            if(infoButtonScript != null) {
                infoButtonScript.target = infoButtonText.gameObject;
            }
        }

        infoButtonText.text = buttonText;
    }

    public void SetInfoTextSizeAndPosition()
    {
        if(infoButtonText != null) {
            // Dividing by the item's x scale offsets the parent's scale; an item scale of 0.8
            // gives a text scale of 2. The lerp with t 0.5 toward zero halves the world position,
            // so (6, 2, 0) becomes (3, 1, 0).
            float transformScale = 1.6f / base.gameObject.transform.localScale.x;
            infoButtonText.transform.localScale = new Vector3(transformScale, transformScale, transformScale);
            infoButtonText.transform.localPosition = new Vector3(4f, -3.4f, 0);
            infoButtonText.transform.position = Vector3.LerpUnclamped(infoButtonText.transform.position, Vector3.zero, 0.5f);
        }
    }

    /// <summary>
    /// Sets the information relevant to each kind of item
    /// </summary>
    private void SetAdditionalCrateInfo()
    {
        // Only basic crates are handled here. When pending crates exist, the count is shown and
        // the price text becomes the localized open label.
        switch(this.shopItemData.itemCategory)
        {
            case ShopItemCategory.BasicCrate:
                this.countText.gameObject.SetActive(false);
                this.usesLeft = 0;
                
                if (playerData.crateContainerIdsToOpen.Count > 0)
                {
                    string crateItemId = shopItemData.basicCrateItem.uniqueId;

                    for (int i = 0; i < playerData.crateContainerIdsToOpen.Count; i++)
                    {
                        if (playerData.crateContainerIdsToOpen[i].itemId == crateItemId)
                        {
                            this.usesLeft++;
                        }
                    }

                    if(this.usesLeft > 0)
                    {
                        this.countText.text = this.usesLeft.ToString();
                        this.countText.gameObject.SetActive(true);
                        this.priceText.text = LocalizationManager.GetTranslation("MenuShop/HUD/Open");
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Updates if this item should be tapable or not
    /// </summary>
    public void RefreshButtonAvailableFromPrice()
    {
        // canClick is restored here as well, which undoes DisableBuyButton and the lock set in
        // BuyItem.
        canClick = true;
        buttonNormal.inactiveState = IsBuyButtonInactive();
    }

    private bool IsBuyButtonInactive()
    {
        // Pending crates and real-money items are never inactive. Otherwise the button is inactive
        // only when the player's coins are below the gems price: 90 coins against a price of 100
        // is inactive, while 100 coins is not.
        if(this.usesLeft > 0)
        {
            return false;
        }
        
        if(shopItemData.realMoneyFlag)
        {
            return false;
        }

        if(playerData.playerCoins < shopItemData.gemsPrice)
        {
            return true;
        }

        return false;
    }

    public void DisableBuyButton()
    {
        // The button stays greyed and ignores taps until RefreshButtonAvailableFromPrice or Setup
        // runs.
        buttonNormal.inactiveState = true;
        canClick = false;
    }

    /// <summary>
    /// Sets the UI information for the crate buttons
    /// </summary>
    public void ResetCrateItem() {
        // Only SetItemTypeInfo is rerun. That restores priceText to initialPrice, recounts
        // usesLeft and leaves the count label hidden, because SetAdditionalCrateInfo is not
        // called.
        SetItemTypeInfo();
    }

    //-----BUY-----
    /// <summary>
    /// Tap on Buy button
    /// </summary>
    public void BuyItem() {
        if (!this.canClick)
        {
            return;
        }
        // The lock is set and every tab button is disabled before dispatching, so that further
        // taps are ignored while the tab handles the open or the buy.
        this.canClick = false;
        this.shopTab.DisableAllButtons();
        if(this.usesLeft > 0)
        {
            this.shopTab.OpenItemShop(this.nextInstanceId, this.tier, this.crateArmy, this.crateExpansion);
            return;
        }

        Debug.Log("BuyItem " + itemName.text);
        this.shopTab.BuyItemShop(this, this.currentIndex);
    }

    public void OnClickDeckBig()
    {
        // Only deck items open the obtained deck popup; taps on any other category do nothing.
        if (shopItemData.itemCategory == ShopItemCategory.DeckIAP)
            gameMenuManager.ShowObtainedDeckPopup(shopItemData.deckItem.prebuiltDeckItem);
    }
}
