/*
 * Runs the crate-opening popup, which reveals a crate's rewards one at a time and then shows them
 * all together in a grid. Setup dresses the crate and starts a looping shake. Because the reward
 * list is still empty at that point, the first shake opens the crate at once, and NextRewardPhase
 * waits until DelayedSetup supplies the rewards. After that, each OnClickCrate stages the next
 * item with SetupItem and animates it out of the crate. FinishAnim and FinishAnimDelayed then add
 * rarity effects, a deck tip and a new shake. currentItemIndex and crateAnimFlag are shared across
 * these calls and decide what the next click does.
 */
using I2.Loc;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class CrateRewardPopup : PopupMenu
{
    private GameMenuManager manager;
    public SpriteRenderer bgSprite;
    public SpriteRenderer crateSprite;
    public SpriteRenderer crateOpenedSprite;
    public SpriteRenderer crateArmySprite;        // Decal over the crate
    public SpriteRenderer crateExpansionSprite;   // Decal over the crate
    public SpriteRenderer crateItemsCounterSprite;
    public SpriteRenderer[] crateStarSprites;
    public GameObject crateSpritesHolder;
    public Shade popupShade;
    public TextMeshPro title;
    public TextMeshPro itemCount;
    /// <summary>
    /// Number of rewards already staged for reveal. It runs from 0 up to items.Count, and
    /// ShowResults raises it to items.Count + 1 so that the next click closes the popup.
    /// </summary>
    private int currentItemIndex;
    private List<ObtainableItemReward> items;
    public Localize tipText;                      // Popup under a reward
    public Vector2 itemFinalPos;                  // The final position where the revealed item will be
    public Material redFontMaterial;
    public Material greenFontMaterial;
    public Material rareFontMaterial;
    public Material epicFontMaterial;
    public Material legendFontMaterial;
    public TextMeshPro rarityText;

    public GameObject openAnim;
    public GameObject whileOpenAnim;
    [DelayedAssetType(typeof(GameObject))]
    public DelayedAsset legendaryItemAnim, epicItemAnim, rareItemAnim;

    /// <summary>
    /// Rarity of the item currently being revealed, stored as a CardRarity value cast to int.
    /// NextRewardPhase uses it to pick the reveal sound.
    /// </summary>
    private int currentRarity = (int)CardRarity.common;
    /// <summary>
    /// While true, OnClickCrate ignores clicks. It is set at the start of a reveal or of the
    /// results grid and cleared only once that animation has finished.
    /// </summary>
    private bool crateAnimFlag;
    private AudioClip chatSound;
    private GameObject movableItem;
    /// <summary>
    /// Grid objects built by ShowResults, in the same order as items, so a position in this list is
    /// also an index into items.
    /// </summary>
    private List<GameObject> itemsList;
    private Tweener shakeAnim;
    private GameObject itemAnim;
	/// <summary>
	/// How many of the revealed items, counted from the first, go into the deck. SetupTip compares
	/// item indices against it.
	/// </summary>
	private int newCardsInDeck;

    public void Setup (GameMenuManager manager, int crateTier, CardArmy crateArmy, CardExpansionType expansion)
    {
        items = new List<ObtainableItemReward>();
        this.manager = manager;

        openAnim.SetActive(false);
        whileOpenAnim.SetActive(false);
        rarityText.gameObject.SetActive(false);

        crateSprite.sprite = manager.menuSprites.GetCrateSprite(crateTier);
        // Shows only the first starCount star sprites. For example, with 2 stars and 3 sprites,
        // indices 0 and 1 are shown and index 2 is hidden.
        int starCount = GameStaticData.GetStarCount( ((CratePrizeSprite)crateTier));
        for (int i = 0; i < crateStarSprites.Length; i++)
        {
            crateStarSprites[i].gameObject.SetActive(i < starCount);
        }
        crateOpenedSprite.sprite = manager.menuSprites.GetCrateOpenSprite(crateTier);
        crateItemsCounterSprite.sprite = manager.menuSprites.GetCrateItemsCounterSprite(crateTier);
        
        // An army decal takes precedence over an expansion. An expansion crate also swaps both
        // crate sprites for the shared expansion art, and the tier-based sprites set above are
        // overwritten.
        if (crateArmy != CardArmy.Neutral)
        {
            crateArmySprite.gameObject.SetActive(true);
            crateExpansionSprite.gameObject.SetActive(false);
            crateArmySprite.sprite = manager.cardSprites.GetCardOverSpriteArmy(crateArmy);
        }
        else if (expansion != CardExpansionType.NoExpansion)
        {
            crateSprite.sprite = manager.menuSprites.expansionCrateSprite;
            crateOpenedSprite.sprite = manager.menuSprites.expansionOpenCrateSprite;
            crateExpansionSprite.gameObject.SetActive(true);
            crateArmySprite.gameObject.SetActive(false);
            crateExpansionSprite.sprite = manager.cardSprites.GetCrateOverSpriteExpansion(expansion);
        }
        else
        {
            crateArmySprite.gameObject.SetActive(false);
            crateExpansionSprite.gameObject.SetActive(false);
        }


        chatSound = null;
        // The opened-crate sprite starts invisible. NextRewardPhase fades it in while the closed
        // sprite fades out, which produces the opening effect.
        SupportMethods.SetSpriteAlpha(crateOpenedSprite,0f);
        currentItemIndex = 0;
        itemCount.gameObject.SetActive(false);
        title.gameObject.GetComponent<Localize>().SetTerm("MainMenu/General/TouchAnywhere");
        title.gameObject.SetActive(true);
        tipText.gameObject.SetActive(false);
        DoShake();
    }

    protected override void OnOpened()
    {
        CustomDebug.Log("OnOpened crate");
        if (popupShade != null)
        {
            popupShade.SwitchShade(true, true);
        }
    }

    public void DelayedSetup (List<ObtainableItemReward> rewardItems, int newCardsInDeck)
    {
        // With no rewards, an error message is shown, and the popup closes when that message is
        // dismissed.
        if (rewardItems.Count == 0) // Error, no items in crate?
        {
            manager.DisplayMessage(LocalizationManager.GetTermTranslation("PlayfabErrors/InvalidContainerItem"), 
                                   delegate () { manager.CloseRewardsPopup(true); });
            return;
        }

        CustomDebug.Log("DelayedSetup with newCardsInDeck " + newCardsInDeck);
        items = rewardItems;
        // Stages item 0 right away, because NextRewardPhase is already waiting for items and
        // animates movableItem as soon as the list is non-empty. The remaining count is then
        // items.Count - 1; for example, 5 rewards show 4.
        SetupItem(currentItemIndex);
        currentItemIndex++;
        itemCount.gameObject.SetActive(true);
        itemCount.text = (items.Count - currentItemIndex).ToString();
		this.newCardsInDeck = newCardsInDeck;
	}

    private void DoShake ()
    {
        // Before the first reveal, the crate waits 1.2 s and shakes harder (0.2). Between later
        // reveals it waits 3 s and shakes at 0.1. The vertical strength is always one fifth of the
        // horizontal one.
        float shakeMultiplier = currentItemIndex > 0 ? 3f : 1.2f;
        float shakeStrength = currentItemIndex > 0 ? 0.1f : 0.2f;
        // OnComplete calls DoShake again, so the shake loops until OnClickCrate kills the tween.
        // Kill(false) does not run OnComplete, which is what breaks the loop.
        shakeAnim = crateSpritesHolder.transform.DOShakePosition(0.2f, new Vector3(shakeStrength, shakeStrength / 5f, 0), 20, 90, false, true)
                                                .SetDelay(shakeMultiplier).OnComplete(DoShake);
       
        // This is true only before DelayedSetup has supplied rewards, so the crate opens by itself
        // without waiting for a click.
        if (items.Count == 0)
        {
            OnClickCrate();
        }
    }

    private IEnumerator NextRewardPhase ()
    {
        openAnim.SetActive(false);
        whileOpenAnim.SetActive(false);
        title.gameObject.SetActive(false);
        tipText.gameObject.SetActive(false);
        rarityText.gameObject.SetActive(false);

        // Blocks further clicks until FinishAnimDelayed clears the flag.
        crateAnimFlag = true;
        yield return new WaitForSeconds(0.2f);
        openAnim.SetActive(true);
        whileOpenAnim.SetActive(true);
        if (items.Count > 0)
        {
            // Remaining count is items.Count minus currentItemIndex, and the counter is hidden
            // once it reaches 0. For example, with 3 items and currentItemIndex 3, the counter is
            // hidden.
            int r = items.Count - currentItemIndex;
            itemCount.text = r.ToString();
            itemCount.gameObject.SetActive(r > 0);
        }
        crateSprite.DOFade(0f, 0.4f);
        crateOpenedSprite.DOFade(1f, 0.4f);
        yield return new WaitForSeconds(0.2f);
        // During the first opening this waits frame by frame until DelayedSetup fills items. Only
        // then does a movableItem exist to animate.
        while (items.Count == 0)
        {
            yield return null;
        }
        if (items.Count > 0)
        {
            int r = items.Count - currentItemIndex;
            itemCount.text = r.ToString();
            itemCount.gameObject.SetActive(r > 0);
        }
        // The item grows from scale zero, as set in SetupItem, to 2 while flying to itemFinalPos.
        // Reaching that position calls FinishAnim.
        movableItem.transform.DOScale(Vector3.one * 2f, 0.25f).SetEase(Ease.OutCubic);
        movableItem.gameObject.transform.DOMove(itemFinalPos, 0.35f).SetEase(Ease.OutQuint).OnComplete(FinishAnim);

		switch (currentRarity) {
			case (int)CardRarity.common:
				manager.PlaySound (MenuSounds.RevealEventPrizeCommon);
				break;
			case (int)CardRarity.rare:
				manager.PlaySound (MenuSounds.RevealEventPrizeRare);
				break;
			case (int)CardRarity.epic:
				manager.PlaySound (MenuSounds.RevealEventPrizeEpic);
				break;
			case (int)CardRarity.legendary:
				manager.PlaySound (MenuSounds.RevealEventPrizeLegendary);
				break;
		}

        // A warlord chat line found by SetSoundChat is played on top of the rarity sound when
        // sound effects are on.
        if (chatSound != null && GameStaticData.soundFxOn)
        {
            manager.buttonAudioSource.PlayOneShot(chatSound);
        }
    }

    private void SetupItem (int index)
    {
        // Removes the previously revealed item before building the next one, so only one revealed
        // item exists at a time.
        if (movableItem != null)
        {
            DestroyImmediate(movableItem);
        }
        currentRarity = items[index].originalItem.cardRarity;
        // Built without a click callback, so the item cannot be clicked during the reveal.
        movableItem = GetCrateItem(items[index].originalItem, items[index].changedAmount, 1);
        movableItem.transform.SetParent(transform);
        movableItem.transform.localScale = Vector3.zero;
        movableItem.transform.position = crateSprite.transform.position;
        movableItem.gameObject.SetActive(true);
        // For every reveal after the first, the crate is reset to closed so that NextRewardPhase
        // can play the opening fade again.
        if (currentItemIndex != 0)
        {
            SupportMethods.SetSpriteAlpha(crateSprite, 1f);
            SupportMethods.SetSpriteAlpha(crateOpenedSprite, 0f);
        }
        SetSoundChat(items[index].originalItem);
    }

    private void SetSoundChat (ObtainableItem originalItem)
    {
        // Cleared first, so an item that is not a warlord chat cosmetic never inherits the
        // previous item's sound.
        chatSound = null;
        if (originalItem.itemType == ObtainableItemType.cosmetic)
        {
            CosmeticItem raw = originalItem as CosmeticItem;
            if (raw.type == CosmeticType.warlordChat) {
                // The warlord is looked up by uniqueId in the player's hero collection, and its
                // chat line is taken by number.
                var warlord = manager.playerData.fullHeroCollection.Find(x => x.uniqueId == raw.associatedWarlord);
				var sound = warlord.GetChatSound(raw.associatedWarlordChatNumber);
                if (sound != null && sound.clip != null)
                {
                    chatSound = sound.clip;
                }                
            }
        }
    }

    /// <summary>
    /// Shows one reward enlarged at itemFinalPos after the grid is clicked. Unlike SetupItem, it
    /// places the item directly at its final scale and position, without animation, and gives it a
    /// full-size collider. Clicking it calls ClickRewardBig to return to the grid.
    /// </summary>
    private void ShowItemAfterResults (int index)
    {
        if (movableItem != null)
        {
            DestroyImmediate(movableItem);
        }
        currentRarity = items[index].originalItem.cardRarity;
        movableItem = GetCrateItem(items[index].originalItem, items[index].changedAmount, 1, ClickRewardBig);
        BasicCardUI cardUi = movableItem.GetComponent<BasicCardUI>();
        BasicCosmeticUI cosmeticUi = movableItem.GetComponent<BasicCosmeticUI>();
        CurrencyUI currencyUi = movableItem.GetComponent<CurrencyUI>();
        // At most one of these three components is expected, matching the prefab GetCrateItem
        // chose. Each one that is present gets its big collider.
        if (cardUi != null)
        {
            cardUi.ColliderBigSize(true);
        }
        if (cosmeticUi != null)
        {
            cosmeticUi.ColliderBigSize(true);
        }
        if (currencyUi != null)
        {
            currencyUi.ColliderBigSize(true);
        }
        movableItem.transform.SetParent(transform);
        movableItem.transform.localScale = Vector3.one * 2f;

        movableItem.transform.position = new Vector3(itemFinalPos.x, itemFinalPos.y, -5f);

        ItemUiInterface itemUiInterface = movableItem.GetComponent<ItemUiInterface>();
        if (itemUiInterface != null)
        {
            itemUiInterface.ShowDescription(false,true);
        }
        movableItem.gameObject.SetActive(true);
        SetupTip(index);
        SetSoundChat(items[index].originalItem);
		if (chatSound != null && GameStaticData.soundFxOn)
        {
            manager.buttonAudioSource.PlayOneShot(chatSound);
        }
    }

    /// <summary>
    /// Instantiates the UI prefab that matches the item type (card, cosmetic or currency) and puts
    /// it on the settings layer and the "Hand" sorting layer. It returns null for any other type. A
    /// callback, when given, makes the item clickable.
    /// </summary>
    private GameObject GetCrateItem (ObtainableItem item, int changedAmount, int itemsShown, Action<GameObject> callback = null)
    {
        if (item.itemType == ObtainableItemType.card)
        {
            BasicCardUI cardUi = Instantiate(manager.playerData.cardUiPrefab.Load()as BasicCardUI);
            cardUi.SetRawCardData(item as RawCardScript, manager.cardSprites);
            cardUi.SetLayer(GameStaticData.SettingsLayer);
            cardUi.SetSortingLayer("Hand");
            if (callback != null)
            {
                cardUi.SetupCollider(callback);
            }
            if (changedAmount > 0)
            {
                // The gem change badge appears only when changedAmount is positive. The second
                // argument is true when more than 3 items are shown together, which is the case
                // only in the ShowResults grid.
                cardUi.SetGemsChange(changedAmount, itemsShown>3);
            }
            return cardUi.gameObject;
        }
        else if (item.itemType == ObtainableItemType.cosmetic)
        {
            BasicCosmeticUI cosmeticUi = Instantiate(manager.playerData.cosmeticUiPrefab.Load()as BasicCosmeticUI);
            cosmeticUi.SetRawCardData(item as CosmeticItem, manager.cardSprites);
            cosmeticUi.SetLayer(GameStaticData.SettingsLayer);
            cosmeticUi.SetSortingLayer("Hand");
            if (callback != null)
            {
                cosmeticUi.SetupCollider(callback);
            }
            if (changedAmount > 0)
            {
                cosmeticUi.SetGemsChange(changedAmount, itemsShown > 3);
            }
            return cosmeticUi.gameObject;
        }
        else if (item.itemType == ObtainableItemType.currency)
        {
            CurrencyUI currencyUi = Instantiate(manager.playerData.currencyUiPrefab.Load()as CurrencyUI);
            currencyUi.Setup(item as CurrencyItem, manager.cardSprites, !manager.playerData.isCampaignCompleted);
            currencyUi.SetLayer(GameStaticData.SettingsLayer);
            currencyUi.SetSortingLayer("Hand");
            if (callback != null)
            {
                currencyUi.SetupCollider(callback);
            }
            return currencyUi.gameObject;
        }
        else
        {
            CustomDebug.LogError("Failed to SetupItem in CratePopup for itemType " + item.itemType);
            return null;
        }
    }

    private void FinishAnim ()
    {
        // Pause before the tip and the next shake: 0.5 s by default, 0.7 s for rare, 1 s for epic
        // and 1.2 s for legendary.
        float nextItemDelay = 0.5f;
        ItemUiInterface itemUi = movableItem.GetComponent<ItemUiInterface>();
        if (itemUi != null)
        {            
			switch (itemUi.GetRarity())
            {			
				case (int)CardRarity.legendary:
                    PlayItemAnim (legendaryItemAnim.Load () as GameObject);					
                    itemUi.ShowDescription(false,false);
                    nextItemDelay = 1.2f;
                    break;
                case (int)CardRarity.epic:
                    PlayItemAnim (epicItemAnim.Load () as GameObject);
                    itemUi.ShowDescription(false,false);
                    nextItemDelay = 1f;
                    break;
                case (int)CardRarity.rare:
                    PlayItemAnim (rareItemAnim.Load () as GameObject);
                    itemUi.ShowDescription(false,false);
                    nextItemDelay = 0.7f;
                    break;
                default:
                    itemUi.ShowDescription(false,true);
                    break;
            }
            SetRarityText(itemUi.GetRarity());
        }
        StartCoroutine(FinishAnimDelayed(nextItemDelay));
        
    }

	private void SetRarityText(int rarity)
	{
		if ( rarityText == null )
			return;
		rarityText.gameObject.SetActive(false);
	}

    /// <summary>
    /// Runs after the rarity pause. It shows the tip for the item just revealed (currentItemIndex -
    /// 1, since SetupItem already advanced the index), restarts the shake, and only then lets
    /// OnClickCrate accept the next click.
    /// </summary>
    private IEnumerator FinishAnimDelayed(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);         
        SetupTip(currentItemIndex - 1);
        DoShake();        
        crateAnimFlag = false;
    }

    private void PlayItemAnim (GameObject animPrefab)
    {
        // With particles disabled, no effect is spawned, but the rarity delays in FinishAnim still
        // apply.
        if (GameStaticData.disableParticles)
            return;
        GameObject anim = Instantiate(animPrefab, movableItem.transform.position, Quaternion.identity);
        // The effect is parented to the revealed item, so it is destroyed together with the item.
        anim.transform.SetParent(movableItem.transform);
        anim.transform.localScale = Vector3.one;
    }

    private void SetupTip (int itemIndex)
    {
        // deckFull is read from the player's current deck when the tip is shown.
        bool deckFull = manager.playerData.currentPlayerDeck.EmptySlotsCount() <= 0;
        // When no new cards go into the deck, the tip is left as it is. NextRewardPhase and
        // ShowResults have already hidden it.
        if (newCardsInDeck <= 0)
            return;
        
        string tipKey = string.Empty;
        Material mat = greenFontMaterial;
        // For example, with newCardsInDeck 2 and a full deck: index 0 shows CardToDeck, index 1
        // shows LastCardToDeck, and index 2 or later shows DeckFull in red. With free slots, every
        // index shows CardToDeck.
        if (!deckFull || itemIndex < newCardsInDeck - 1) {
			tipKey = "Tips/Crate/CardToDeck";
        }
        else if (itemIndex == newCardsInDeck - 1) {
            tipKey = "Tips/Crate/LastCardToDeck";
        }
        else if (itemIndex > newCardsInDeck -1 ) {
            tipKey = "Tips/Crate/DeckFull";
            mat = redFontMaterial;
        }        
               
        if (string.IsNullOrEmpty(tipKey))
        {
            tipText.gameObject.SetActive(false);
            return;
        }

        tipText.SetTerm(tipKey);
        tipText.gameObject.GetComponent<TextMeshPro>().fontMaterial = mat;
        tipText.gameObject.SetActive(true);
    }

    private IEnumerator ShowResults ()
    {
        if (movableItem != null)
        {
            DestroyImmediate(movableItem);
        }
        // Blocks clicks while the grid fades in. currentItemIndex is advanced past items.Count
        // only after the 0.5 s wait, so the click after that closes the popup.
        crateAnimFlag = true;
        title.gameObject.GetComponent<Localize>().SetTerm("MainMenu/General/YourRewards");
        title.gameObject.SetActive(true);
        tipText.gameObject.SetActive(false);
        itemCount.gameObject.SetActive(false);
        itemsList = new List<GameObject>();

        for (int i = 0; i < items.Count; i++)
        {
            // Passes items.Count as itemsShown, so every grid item gets the compact gem badge once
            // there are more than 3 rewards. Each grid item calls ClickReward when it is clicked.
            GameObject item = GetCrateItem(items[i].originalItem, items[i].changedAmount, items.Count, ClickReward);
            item.transform.SetParent(transform);
            ItemUiInterface itemUiInterface = item.GetComponent<ItemUiInterface>();
            itemUiInterface.SetLayer(GameStaticData.SettingsLayer);
            itemsList.Add(item);
            // The z of -5 keeps grid items in front of the crate sprites, the same depth
            // ShowItemAfterResults uses for the enlarged item.
            item.transform.position = new Vector3(ItemPos(items.Count, i).x, ItemPos(items.Count, i).y, -5f);
            item.transform.localScale = Vector3.one * ItemSize(items.Count);
            itemUiInterface.SetCardTransparency(0f);
            itemUiInterface.FadeCard(1f, 0.2f);
        }
        yield return new WaitForSeconds(0.5f);
        currentItemIndex++;
        crateAnimFlag = false;
    }

    private void ClickReward (GameObject obj)
    {
        // Finds the clicked object's position in itemsList, which also indexes items, and hides
        // the whole grid while the enlarged version is shown.
        int itemClicked = 0;
        for (int i = 0; i < itemsList.Count; i++)
        {
            if (itemsList[i] == obj)
            {
                itemClicked = i;
            }
            itemsList[i].SetActive(false);
        }
        ShowItemAfterResults(itemClicked);
    }

    private void ClickRewardBig (GameObject obj)
    {
        for (int i = 0; i < itemsList.Count; i++)
        {
            itemsList[i].SetActive(true);
        }
        // Brings the grid back and hides the enlarged item. The hidden item stays as movableItem
        // until the next ShowItemAfterResults destroys it.
        obj.SetActive(false);
        tipText.gameObject.SetActive(false);
    }

    public void ClickCloseSettingsPopup ()
    {
        // Once the results grid has been reached, this closes the popup. Before that, the close
        // button counts as a crate click and advances the reveal.
        if (currentItemIndex >= items.Count)
        {
            manager.PlaySound(MenuSounds.xButton);
            manager.CloseRewardsPopup(true);
        }
        else
        {
            OnClickCrate();
        }
    }

    public void OnClickCrate ()
    {
        if (crateAnimFlag)
        {
            return;
        }
        if (shakeAnim != null)
        {
            // Stops the idle shake. FinishAnimDelayed starts a new one after the reveal.
            shakeAnim.Kill(false);
        }
        // Reached only from the automatic open in DoShake, before any rewards are known.
        // NextRewardPhase then waits for DelayedSetup.
        if (items.Count == 0)
        {
            StartCoroutine(NextRewardPhase());
        }

        else if (currentItemIndex < items.Count)
        {
            SetupItem(currentItemIndex);
            currentItemIndex++;
            StartCoroutine(NextRewardPhase());
        }
        else if (currentItemIndex == items.Count)
        {
            StartCoroutine(ShowResults());
        }
        else
        {
            ClickCloseSettingsPopup();
        }
    }

    /// <summary>
    /// Grid scale by reward count: 1.8 for one item, 1.7 for two, 1.4 for three and 1.3 for four or
    /// more.
    /// </summary>
    public float ItemSize (int numItems)
    {
        switch (numItems)
        {
            case 1:
                return 1.8f;
            case 2:
                return 1.7f;
            case 3:
                return 1.4f;
            case 4:
                return 1.3f;
            case 5:
                return 1.3f;
            default:
                return 1.3f;
        }
    }

    /// <summary>
    /// Fixed layouts by reward count. One to three items sit in a single row at y 0.3. Four items
    /// form a 2×2 grid. Five items have three on top and two below. Six or more use a 3×2 grid, and
    /// every index from 5 up shares the last slot, (5.3, -2).
    /// </summary>
    public Vector2 ItemPos (int numItems, int thisItem)
    {
        switch (numItems)
        {
            case 1:
                return new Vector2(2.16f, 0.3f);
            case 2:
                if (thisItem == 0)
                    return new Vector2(0.17f, 0.3f);
                else
                    return new Vector2(4.15f, 0.3f);
            case 3:
                switch (thisItem)
                {
                    case 0:
                        return new Vector2(-0.7f, 0.3f);
                    case 1:
                        return new Vector2(2.3f, 0.3f);
                    default:
                        return new Vector2(5.3f, 0.3f);
                }
            case 4:
                switch (thisItem)
                {
                    case 0:
                        return new Vector2(0.5f, 1.83f);
                    case 1:
                        return new Vector2(3.85f, 1.83f);
                    case 2:
                        return new Vector2(0.5f, -2f);
                    default:
                        return new Vector2(3.85f, -2f);
                }
            case 5:
                switch (thisItem)
                {
                    case 0:
                        return new Vector2(-0.5f, 1.83f);
                    case 1:
                        return new Vector2(2.4f, 1.83f);
                    case 2:
                        return new Vector2(5.3f, 1.83f);
                    case 3:
                        return new Vector2(0.85f, -2f);
                    default:
                        return new Vector2(3.85f, -2f);
                }
            default:
                switch (thisItem)
                {
                    case 0:
                        return new Vector2(-0.5f, 1.83f);
                    case 1:
                        return new Vector2(2.4f, 1.83f);
                    case 2:
                        return new Vector2(5.3f, 1.83f);
                    case 3:
                        return new Vector2(-0.5f, -2f);
                    case 4:
                        return new Vector2(2.4f, -2f);
                    default:
                        return new Vector2(5.3f, -2f);
                }
        }
    }
}
