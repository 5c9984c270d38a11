/*
 * Drives the shop menu: SetupMenu refreshes currency, hides the special offer button when there is
 * nothing left to buy, and shows the current tab, while ShowShopTab toggles tab objects and button
 * tints and falls back to the crates tab when the data a tab needs isn't ready. Purchases come
 * from ShopTab into BuyItem, which takes the gem or real-money path on playerData behind a
 * blocking spinner, then ResetMenu refreshes the affected tab. Crate opening shows the rewards
 * menu first and fills it when rewards arrive, with crateResponseReceived stopping the success and
 * error callbacks from both acting. A big preview animates a ShopCard into place and lets it be
 * bought directly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using PlayFab;

public class ShopmenuManager : BaseMenu
{
    public override void SetupMenu()
    {
        CustomDebug.Log("SetupMenu: shop");
        base.menuTitle.SetTerm("MainMenu/MainButtons/ButtonLabel/Shop");

        SetGemsAndMoney();
        UpdateSpecialOffer();
        UpdateCouponsTab();

        // This runs before the download check below, so a coins or tickets tab opened while the
        // database isn't ready falls back to crates with an error message.
        ShowShopTab(currentTabType);

        if(playerData.shopDatabase.databaseReady == false)
        {
            playerData.DownloadInAppPurchases();
        }

        specialTitle.SetActive(manager.playerData.shopDatabase.specialOffersInShop);
    }

    void UpdateCouponsTab()
    {
        tabButtons[6].gameObject.SetActive(true);
    }

    public IEnumerator DelayedShopStart(ShopTabType shopType)
    {
        currentTabType = shopType;
        // We need to delay the shop initialization since we want the preview screen to be updated and it needs to wait 1 more frame to fully update
        yield return new WaitForEndOfFrame();
        ShowShopTab(currentTabType);
    }

    public void ShowShopTab(ShopTabType shopType, float alphaDelay = 0.1f)
    {
        // The tab type is stored before the popup check, so a blocked change is still remembered
        // for CheckShopAvailable and the next SetupMenu.
        currentTabType = shopType;
        if(!manager.CanOpenNewPopup("Can't change shop tab instant cause popup is open"))
        {
            return;
        }


        // CheckShopAvailable returns true when the tab's data is not ready. The recursive call
        // always ends, because CratesShop hits the default case and passes.
        if (CheckShopAvailable())
        {
            // return to crates
            ShowShopTab(ShopTabType.CratesShop, 0);
            return;
        }

        resetButtons();
        resetTabs();

        // tabs and tabButtons are indexed by the enum value, so their order must match
        // ShopTabType.
        tabs[(int)shopType].gameObject.SetActive(true);
        tabs[(int)shopType].Initialize((int)shopType);
        menuTitle.SetTerm(tabs[(int)shopType].title);
        tabButtons[(int)shopType].SetElementAlpha(0.1f, alphaDelay);

        // resetButtons set every sprite back to full alpha, and these lines dim only the selected
        // tab's sprites to alpha 0.2.
        if (tabButtons[(int)shopType].buttonSprite != null)
        {
            tabButtons[(int)shopType].buttonSprite.color = new Color(1f, 1f, 1f, 0.2f);
        }
        if (tabButtons[(int)shopType].pressedSprite != null)
        {
            tabButtons[(int)shopType].pressedSprite.color = new Color(1f, 1f, 1f, 0.2f);
        }
        if (tabButtons[(int)shopType].pressedSpriteLight != null)
        {
            tabButtons[(int)shopType].pressedSpriteLight.color = new Color(1f, 1f, 1f, 0.2f);
        }

        playerData.gameAnalytics.SendEnterStore(shopType);
    }

    private bool CheckShopAvailable()
    {
        // Example: CardShop while dailyDealsReady is false gives true, shows the error message,
        // and makes the caller switch to crates. Any tab not listed, such as CratesShop, always
        // passes.
        bool result = false;
        switch (currentTabType)
        {
            case ShopTabType.CoinsShop:
            case ShopTabType.TicketsShop:
                if (!playerData.shopDatabase.databaseReady)
                {
                    result = true;
                }
                break;

            case ShopTabType.CardShop:
            case ShopTabType.CosmeticShop:
                if (!playerData.shopDatabase.dailyDealsReady)
                {
                    result = true;
                }
                break;

            case ShopTabType.SpecialShop:
                if (!playerData.shopDatabase.databaseReady || !playerData.shopDatabase.specialOfferReady)
                {
                    result = true;
                }
                break;
            default:
                break;
        }

        if (result)
        {
            manager.DisplayMessage(LocalizationManager.GetTranslation("MenuShop/HUD/ErrorNotSetted"), null);
        }

        return result;
    }

    public void ClickShop(int shopButtonIndex)
    {
        // The button index is cast straight to ShopTabType, so button wiring must use the enum
        // values.
        ShowShopTab((ShopTabType)shopButtonIndex, 0.2f);
    }

    public void ResetCrateMenu(int shop)
    {
        tabs[shop].ResetCrateMenu();
        tabs[shop].RefreshButtons();
    }

    public void ResetSpecialMenu()
    {
        // An offer counts as completed only when every item is a DeckIAP whose deck is already
        // purchased, and any other item keeps it open. Example: two decks with one owned is not
        // completed, so the special tab is shown. An offer with no items counts as completed.
        currentOffer = playerData.shopDatabase.currentSpecialOffer;
        bool specialOfferCompleted = true;
        if (currentOffer != null)
        {
            for (int i = 0; i < currentOffer.items.Count; i++)
            {
                ShopItemInstance f = currentOffer.items[i];
                if (f.itemData.itemCategory == ShopItemCategory.DeckIAP)
                {
                    if (!playerData.purchasedDecks.Contains(f.itemData.deckItem.uniqueId))
                    {
                        specialOfferCompleted = false;
                        break;
                    }
                }
                else
                {
                    specialOfferCompleted = false;
                    break;
                }
            }
        }


        // With no active offer, or a completed one, the button at index 1 is hidden and the crates
        // tab is shown; otherwise the special tab opens.
        if (currentOffer == null || specialOfferCompleted)
        {
            tabButtons[1].gameObject.SetActive(false);
            ShowShopTab(ShopTabType.CratesShop);
        }
        else
        {
            ShowShopTab(ShopTabType.SpecialShop);
        }
    }

    public void SetGemsAndMoney()
	{
        manager.SetGemsAndMoney();
	}

    void UpdateSpecialOffer()
    {
        // Uses the same completion rule as ResetSpecialMenu, but a DeckIAP item with a null
        // deckItem counts as unowned. It only hides the button and never switches tab.
        currentOffer = playerData.shopDatabase.currentSpecialOffer;

        bool specialOfferCompleted = true;
        if (currentOffer != null)
        {
            for (int i = 0; i < currentOffer.items.Count; i++)
            {
                ShopItemInstance f = currentOffer.items[i];
                if (f.itemData.itemCategory == ShopItemCategory.DeckIAP)
                {
                    if (f.itemData.deckItem == null || !playerData.purchasedDecks.Contains(f.itemData.deckItem.uniqueId))
                    {
                        specialOfferCompleted = false;
                        break;
                    }
                }
                else
                {
                    specialOfferCompleted = false;
                    break;
                }
            }
        }

        if (currentOffer == null || specialOfferCompleted)
        {
            tabButtons[1].gameObject.SetActive(false);
        }
    }

    public void BigDisplayCard(ShopCard card)
    {
        // cardDisplayed is set before validation, so it holds the argument even when the method
        // logs and returns.
        cardDisplayed = card;
        // Cosmetic cards go straight to the routine; other cards need rawCardData, or an error is
        // logged and nothing is shown.
        if (card && card.cosmeticUI)
        {
            CustomDebug.Log("Called BigDisplayCard " + card.cosmeticUI.itemData.name);
            StartCoroutine(BigDisplayCardRoutine(card));
        }
        else if (card == null || card.rawCardData == null)
        {
            CustomDebug.LogError("Trying to BigDisplayCard but card == null? " + (card == null));
            return;
        }
        else
        {
            CustomDebug.Log("Called BigDisplayCard " + card.cardName);
            StartCoroutine(BigDisplayCardRoutine(card));
        }

        

    }

    IEnumerator BigDisplayCardRoutine(ShopCard card)
    {
        float timeToMove = 0.2f;

        manager.PlaySound(MenuSounds.SelectItem);

        // Waits one frame before preparing the preview.
        yield return 1;
        
        if (card.cardUI)
        {
            menuShade.SwitchShade(true, true);

            bigCardDisplay.transform.localScale = Vector3.one;
            bigCardDisplay.transform.position = card.transform.position;

            bigCardDisplay.cardUi.SetRawCardData(card.rawCardData, cardSprites, false, false);
            bigCardDisplay.PrepareDisplayInShop(playerData.ownedCardsCollection.GetOwnedCopies(card.rawCardData));
        }
        else if(card.cosmeticUI)
        {
            menuShade.SwitchShade(true, true);

            bigCardDisplay.transform.localScale = Vector3.one;
            bigCardDisplay.transform.position = card.transform.position;

            bigCardDisplay.cosmeticUi.SetRawCardData(card.cosmeticUI.itemData, cardSprites);
            bigCardDisplay.PrepareDisplayInShopCosmetic(playerData.ownedCosmetics.Contains(card.cosmeticUI.itemData), card.cosmeticUI.itemData.type.ToString());
        }
        

        // The card UI is shown whenever card.cardUI exists, and the cosmetic UI otherwise.
        bigCardDisplay.cardUi.gameObject.SetActive(card.cardUI);
        bigCardDisplay.cosmeticUi.gameObject.SetActive(!card.cardUI);
        bigCardDisplay.gameObject.SetActive(true);

        CustomDebug.Log("Finished preparing bigDisplayCard");
        // Move and scale both take 0.2 s, and the description appears only from the scale tween's
        // OnComplete.
        bigCardDisplay.transform.DOMove(bigDisplayCardPos, timeToMove).SetEase(Ease.OutQuad);

        if(card.cardUI)
        {
            bigCardDisplay.transform.DOScale(Vector3.one * bigDisplayCardSize, timeToMove).SetEase(Ease.OutQuad).
                OnComplete(ShowCardDescription);
        }
        else if(card.cosmeticUI)
        {
            bigCardDisplay.transform.DOScale(Vector3.one * bigDisplayCardSize, timeToMove).SetEase(Ease.OutQuad).
                OnComplete(ShowCosmeticDescription);
        }

        CustomDebug.Log("Finished moving bigDisplayCard into position");
    }

    void ShowCardDescription()
    {
        bigCardDisplay.FinishDisplayingInShop();
    }

    void ShowCosmeticDescription()
    {
        bigCardDisplay.FinishDisplayingCosmeticInShop();
    }

    public void ClickCloseBigDisplay()
    {
        menuShade.SwitchShade(false, false);
        bigCardDisplay.gameObject.SetActive(false);
    }

    public void ClickBuyCard()
    {
        if(!manager.CanOpenNewPopup("Can't buy card cause popup is open"))
        {
            return;
        }
        // The buy button is disabled and the spinner started before the request. On failure only
        // the spinner stops; on success currency, animation and the owned count are refreshed,
        // with false passed as the last argument when preparing the preview again.
        bigCardDisplay.DisableBuyButton();
        blockingOverlay.StartSpinning(true, true, true);
        playerData.BuyCard(cardDisplayed, (bool success, PlayFabError error) =>
        {
            if(!success)
            {
                CustomDebug.LogWarning("Failed to buy card " + cardDisplayed.cardName);
                blockingOverlay.StopSpinning();
                return;
            }
            SetGemsAndMoney();
            PlayBuyCardAnim(cardDisplayed);
            
            if(cardDisplayed.cardUI)
            {
                bigCardDisplay.PrepareDisplayInShop(playerData.ownedCardsCollection.GetOwnedCopies(cardDisplayed.rawCardData), false);
            }
            else if(cardDisplayed.cosmeticUI)
            {
                bigCardDisplay.PrepareDisplayInShopCosmetic(playerData.ownedCosmetics.Contains(cardDisplayed.cosmeticUI.itemData), cardDisplayed.cosmeticUI.itemData.type.ToString(),false);
            }
            
            blockingOverlay.StopSpinning();
        });
    }

    void PlayBuyCardAnim(ShopCard cardBought)
    {
        // With particles disabled this returns before any sound is played as well.
        if(GameStaticData.disableParticles)
        {
            return;
        }
        DelayedAsset asset = commonItemAnim;
        // The rarity cast picks both the animation and the sound, and unknown values fall back to
        // common.
        switch ((EnumCardQuality)cardBought.rarity)
        {
            case EnumCardQuality.VERY_RARE:
                asset = legendaryItemAnim;
                manager.PlaySound(MenuSounds.RevealCardLegend);
                break;
            case EnumCardQuality.EPIC:
                asset = epicItemAnim;
                manager.PlaySound(MenuSounds.RevealCardEpic);
                break;
            case EnumCardQuality.RARE:
                asset = rareItemAnim;
                manager.PlaySound(MenuSounds.RevealCardRare);
                break;
            case EnumCardQuality.COMMON:
            default:
                asset = commonItemAnim;
                manager.PlaySound(MenuSounds.RevealCardCommon);
                break;
        }

        if(asset == null)
        {
            return;
        }
        GameObject prefab =  asset.Load() as GameObject;
        
        // The effect is spawned at this manager's position and then parented to the preview.
        GameObject instance = Instantiate(prefab, transform.position, Quaternion.identity);
        instance.transform.SetParent(bigCardDisplay.transform);
    }

    public void OpenCrate(string instanceId, int tier, CardArmy crateArmy, CardExpansionType expansion, int shopIndex)
    {
        // The flag is reset for each opening, and the rewards menu is opened before the request so
        // it is visible while waiting.
        crateResponseReceived = false;

        manager.OpenRewardsMenu(tier, crateArmy, expansion);

        StartCoroutine(playerData.OpenCrate(instanceId, rewards =>
        {
            // Stops a second success callback from setting up rewards again once a response has
            // been handled.
            if (crateResponseReceived)
            {
                CustomDebug.LogError("Response already received");
                return;
            }
            if (rewards == null || rewards.Count == 0)
            {
                CustomDebug.LogError("Response empty");
                manager.CloseRewardsPopup(true);
                return;
            }

            manager.SetupRewardsMenu(rewards, 0);
            // The flag is set only after non-empty rewards arrive. An empty response closes the
            // popup without setting it, so a later error callback can still close it.
            crateResponseReceived = true;

            // Removes only the first entry with this instanceId, then ResetCrateMenu rebuilds the
            // tab's crate slots.
            for (int i = 0; i < playerData.crateContainerIdsToOpen.Count; i++)
            {
                if (playerData.crateContainerIdsToOpen[i].instanceId == instanceId)
                {
                    playerData.crateContainerIdsToOpen.RemoveAt(i);
                    break;
                }
            }

            ResetCrateMenu(shopIndex);

        }, () =>
        {
            if (crateResponseReceived)
            {
                CustomDebug.LogError("Error but response already received");
                return;
            }

            manager.CloseRewardsPopup(true);
        }));
    }

    public void BuyItem(ItemUIShop itemFromShop, ItemData shopItemData, int shopIndex)
    {
        // An individual card or cosmetic gives Daily, otherwise DeckIAP gives Special, and
        // everything else gives Main. Because the Daily check comes first, a DeckIAP item with a
        // cosmeticItem set would be Daily.
        StoreBuyType storeType = StoreBuyType.Main;
        if (shopItemData.individualCard != null || shopItemData.cosmeticItem != null)
        {
            storeType = StoreBuyType.Daily;
        }
        else if (shopItemData.itemCategory == ShopItemCategory.DeckIAP)
        {
            storeType = StoreBuyType.Special;
        }

        CustomDebug.Log("BuyItem itemFromShop " + itemFromShop.itemName.text + ", shopItem " + shopItemData.storeId + " storeType " + storeType.ToString());

        // The log above runs even when a popup blocks the purchase, but nothing is started.
        if(!manager.CanOpenNewPopup("Can't buy item cause popup is open"))
        {
            return;
        }

        blockingOverlay.StartSpinning(true, true, true);
        ShopItemInstance itemBought = new ShopItemInstance(shopItemData);

        if(shopItemData.realMoneyFlag)
        {
            // Real-money items take their inAppItem from allItems, keyed by inAppPurchaseId.
            itemBought.inAppItem = playerData.shopDatabase.allItems[shopItemData.inAppPurchaseId].inAppItem;
        }

        CustomDebug.Log("ShopItemInstance " + itemBought.id);

        if(itemBought.itemData.realMoneyFlag)
        {
            playerData.BuyWithMoney(itemBought, rewards =>
            {
                MoneyPurchaseSuccessful(itemBought, shopIndex, rewards);
            }, errorMessage =>
            {
                MoneyPurchaseFailed(itemBought, shopIndex, errorMessage);
            });
        }
        else
        {
            playerData.BuyWithGems(itemBought, storeType, (success, error, rewards, cards) =>
            {
                // On the gem path the spinner stops and the menu resets on both success and
                // failure. A successful BasicCrate then opens the crate using the slot's
                // nextInstanceId, tier, army and expansion.
                blockingOverlay.StopSpinning();
                ResetMenu(itemBought.itemData.itemCategory, shopIndex);
                if (success)
                {
                    SetGemsAndMoney();
                    if (itemBought.itemData.itemCategory == ShopItemCategory.DeckIAP)
                    {
                        manager.ShowObtainedDeckPopup(itemBought.itemData.deckItem.prebuiltDeckItem, true, rewards);
                    }
                    else if (itemBought.itemData.itemCategory == ShopItemCategory.BasicCrate)
                    {
                        OpenCrate(itemFromShop.nextInstanceId, itemFromShop.tier, itemFromShop.crateArmy, itemFromShop.crateExpansion, shopIndex);
                    }
                }
                else if (error != null)
                {
                    CustomDebug.LogWarning("Failed to buy item. " + error.ErrorMessage);
                }
            });
        }
    }

    /// <summary>
    /// Real-money success doesn't call OpenCrate; crate rewards go straight into a rewards menu
    /// opened with neutral, no-expansion defaults.
    /// </summary>
    void MoneyPurchaseSuccessful(ShopItemInstance itemBought, int shopIndex, List<ObtainableItemReward> rewards)
    {
        CustomDebug.LogWarning("Buy with money successful");
        blockingOverlay.StopSpinning();
        ResetMenu(itemBought.itemData.itemCategory, shopIndex);
        if (itemBought.itemData.itemCategory == ShopItemCategory.DeckIAP)
        {
            manager.ShowObtainedDeckPopup(itemBought.itemData.deckItem.prebuiltDeckItem, true, rewards);
        }
        else if(itemBought.itemData.itemCategory == ShopItemCategory.BasicCrate)
        {
            manager.OpenRewardsMenu(0, CardArmy.Neutral, CardExpansionType.NoExpansion);
            manager.SetupRewardsMenu(rewards, 0);
        }
    }

    void MoneyPurchaseFailed(ShopItemInstance itemBought, int shopIndex, string errorMessage)
    {
        CustomDebug.LogWarning("Buy with money failed " + errorMessage);
        blockingOverlay.StopSpinning();
        // The menu reset is passed as the message callback, so it is deferred until that callback
        // runs.
        manager.DisplayMessage(errorMessage, () =>
        {
            ResetMenu(itemBought.itemData.itemCategory, shopIndex);

        });
    }

    /// <summary>
    /// Currency is refreshed first. Cosmetic shows the cosmetic tab again, DeckIAP re-evaluates the
    /// special offer, and every other category refreshes the crate slots of the tab at shopIndex.
    /// </summary>
    void ResetMenu(ShopItemCategory shopItemCategory, int shopIndex)
    {
        SetGemsAndMoney();
        switch (shopItemCategory)
        {
            case ShopItemCategory.Cosmetic:
                ShowShopTab(ShopTabType.CosmeticShop);
                break;
            case ShopItemCategory.DeckIAP:
                ResetSpecialMenu();
                break;
            case ShopItemCategory.BasicCrate:
            default:
                ResetCrateMenu(shopIndex);
                break;
        }
    }

    public void OnRedeemCoupon(string coupon, System.Action completeCallback)
    {
        // The rewards menu opens before the request. On success it is filled and completeCallback
        // runs; on failure analytics records false, the popup closes and a message is shown, and
        // completeCallback is not invoked.
        manager.OpenRewardsMenu(0, CardArmy.Neutral, CardExpansionType.NoExpansion);
        playerData.RedeemCoupon(coupon, rewards =>
        {
            manager.SetupRewardsMenu(rewards, 0);
            completeCallback.Invoke();

        }, () =>
        {
            playerData.gameAnalytics.SendRedeemCoupon(coupon, false);
            manager.CloseRewardsPopup(true);
            manager.DisplayMessage(LocalizationManager.GetTranslation("MenuShop/Tips/CouponFailed"));
        });
    }

    void resetTabs()
    {
        // Every tab is deactivated, and ShowShopTab then reactivates only the chosen one.
        for (int i = 0; i < tabs.Length; i++)
        {
            tabs[i].gameObject.SetActive(false);
        }
    }

    void resetButtons()
    {
        // Reset the buttons
        for (int i = 0; i < tabButtons.Length; i++)
        {
            if (tabButtons[i].buttonSprite != null)
            {
                tabButtons[i].buttonSprite.color = new Color(1f, 1f, 1f, 1f);
            }
            if (tabButtons[i].pressedSprite != null)
            {
                tabButtons[i].pressedSprite.color = new Color(1f, 1f, 1f, 1f);
            }
            if (tabButtons[i].pressedSpriteLight != null)
            {
                tabButtons[i].pressedSpriteLight.color = new Color(1f, 1f, 1f, 1f);
            }
        }
    }

    public ClickButtonNavigationSwitchable[] tabButtons;
    public ShopTab[] tabs;
    public DisplayCard bigCardDisplay;
    public Shade menuShade;
    public Vector2 bigDisplayCardPos;
    public float bigDisplayCardSize;
    public Shade shade;

    public GameObject specialTitle;

    [DelayedAssetType(typeof(GameObject))]
    public DelayedAsset legendaryItemAnim;
    [DelayedAssetType(typeof(GameObject))]
    public DelayedAsset epicItemAnim;
    [DelayedAssetType(typeof(GameObject))]
    public DelayedAsset rareItemAnim;
    [DelayedAssetType(typeof(GameObject))]
    public DelayedAsset commonItemAnim;

    /// <summary>
    /// Set by BigDisplayCard and read by ClickBuyCard and its purchase callback.
    /// </summary>
    private ShopCard cardDisplayed;
    private SpecialOffer currentOffer;
    /// <summary>
    /// Shared by SetupMenu, DelayedShopStart, ShowShopTab and CheckShopAvailable.
    /// </summary>
    private ShopTabType currentTabType;

    /// <summary>
    /// Tells whether the current crate opening has already handled a non-empty response, so later
    /// success or error callbacks are ignored.
    /// </summary>
    private bool crateResponseReceived;
}
