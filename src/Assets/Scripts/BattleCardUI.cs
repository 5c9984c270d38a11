/*
 * Shows a battle card as either a hand card or an on-board unit, driven by a CardScript whose
 * manager supplies sprites, animation prefabs, sounds and timing values. SetRawCardData must run
 * first, because every sprite and prefab lookup goes through cardScript. Status traits are shown
 * as prefab frames that are instantiated once, parented to the card and kept in fields.
 * SetSortingOrder and SetSortingLayer cache the last order and layer so that frames created later
 * are sorted to match. SetObjectVisibility switches between card back, card face and unit frame
 * for each CardStateOptions value, and clears status frames once the card leaves play.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BattleCardUI : BasicCardUI {

    /// <summary>
    /// These three shortcuts read through cardScript, so they throw until SetRawCardData has
    /// assigned it.
    /// </summary>
    BattleManager manager { get { return cardScript.manager; } }
    CardSprites cardSprites { get { return cardScript.manager.cardSprites; } }
    VarsGlobal globalVars { get { return cardScript.manager.globalVars; } }
    public SpriteRenderer minionFrame;    
    public SpriteRenderer cardBack;
    public SpriteRenderer cardBackShadow;
    public SpriteRenderer damageIcon;    
    public TextMeshPro damageText;    
    public SpriteRenderer minionLight;    
    public TextMeshPro healText;    
    public SpriteRenderer healIcon;    
    public SpriteRenderer canAttackAnim;    
    public SpriteRenderer abilityIcon;    
    public TextMeshPro[] traitCounters;
    public TextMeshPro createdByText;
    public TextMeshPro placeholderText;
    public TextMeshPro inBattleIdText;
    /// <summary>
    /// These three fields, like lastClickPos, playCardAnim and highlightIconAnim further down, are
    /// declared here with no other use in this file.
    /// </summary>
    Vector3 originalPosInHand;
    Quaternion originalRotInHand;
    Vector2 originalPosInPlay;
    /// <summary>
    /// Spinning marker shown over the ability icon when the active ability can be used. It is
    /// created on demand by ActivateAbilityAnim and then reused or destroyed.
    /// </summary>
    SpriteRenderer canAbilityAnim;
    Tweener healthTween;
    Tweener attackTween;
    Tweener costTween;
    Vector2 lastClickPos;
    GameObject playCardAnim;
    CardScript cardScript;
    /// <summary>
    /// SetRawCardData and the other methods here never create this list, so StopAnimsInPlay returns
    /// early while it is null.
    /// </summary>
    List<GameObject> activeAnimsInPlay;
    /// <summary>
    /// Each of these status frames is an instance parented to this card and stays null until its
    /// trait is first shown. Unstoppable and flying share unstoppableFrame, so only one of those
    /// two frames can exist at a time.
    /// </summary>
    GameObject summonSicknessFrame;
    GameObject shieldFrame;
    GameObject bloodThirstFrame;
    GameObject dropPodFrame;
    GameObject cantAttackFrame;
    GameObject frontLineFrame;
    GameObject stunnedFrame;
    GameObject stealthFrame;
    GameObject jammedFrame;
    GameObject mulliganSelectedFrame;
    GameObject poisonFrame;    
    GameObject unstoppableFrame;    
    GameObject whileInPlayFrame;
    MulliganFrame mulliganButtonFrame;
    GameObject perfectionFrame; 
    /// <summary>
    /// The last base order, (newOrder + 1) * 10, kept so that frames created later can be sorted to
    /// match the card.
    /// </summary>
    int lastOrder;
    /// <summary>
    /// The default layer used by frames created before SetSortingLayer is first called.
    /// </summary>
    string lastLayer = "Elements";
    Tweener highlightIconAnim;
    /// <summary>
    /// The base scale of the trait icons, read the first time HighlightIcon runs. Zero means it has
    /// not been read yet.
    /// </summary>
    float iconSize;

    /// <summary>
    /// Binds the card to its CardScript and fills in the static face: frame, light, race plaque,
    /// icons, rarity colour and art. It should run before any other method, since they all go
    /// through cardScript.
    /// </summary>
    public void SetRawCardData(CardScript cardScript) {

        // This must be assigned before the base call, because the cardSprites argument is read
        // through cardScript.manager.
        this.cardScript = cardScript;
		base.SetRawCardData(cardScript.rawCardData, cardSprites);		

		// The era icon copies whatever active state cardFrame already has, so it stays hidden
		// whenever the face frame is hidden.
		if (eraIcon != null) eraIcon.gameObject.SetActive(cardFrame.gameObject.activeSelf);
		if (eraIcon != null) eraIcon.sprite = cardSprites.GetExpansionSprite(rawCardData.expansionPack);
		cardLight.sprite = cardSprites.GetCardLightSprite(cardType, cardRarity);		
		raceText.gameObject.SetActive(SupportMethods.ShowRacePlaque(rawCardData));
		cardFrame.sprite = cardSprites.GetCardFrameSprite(cardType, cardRarity);		
		legionIcon.sprite = cardSprites.GetCardOverSprite(cardScript.rawCardData);
        iconHolder.sprite = cardSprites.GetIconHolder(cardScript.rawCardData);

		// Attack and health frames and texts exist only for unit types. Spells keep them hidden.
		bool isUnit = SupportMethods.IsUnitType(cardType);
		healthFrame.gameObject.SetActive(isUnit);
		attackFrame.gameObject.SetActive(isUnit);		
		healthText.gameObject.SetActive(isUnit);
		attackText.gameObject.SetActive(isUnit);

		cardFrame.color = cardSprites.GetRarityColor(rawCardData.cardRarity);

		// Placeholder art is shown if the card is flagged as placeholder and the global sign is
		// enabled, or if the card has no sprite at all. The placeholder text is deactivated only
		// when real art is shown. ShowPlaceholderSprite sets the text but leaves its active state
		// as it was.
		if (rawCardData.placeholderArt && GameStaticData.showPlaceholderSign) {
            ShowPlaceholderSprite();
		} else {
			cardImage.sprite = rawCardData.cardSprite;
            if (cardImage.sprite == null) {
                ShowPlaceholderSprite();                
            } else {
                placeholderText.gameObject.SetActive(false);
            }
		}

        inBattleIdText.gameObject.SetActive(false);
		
	}

    void ShowPlaceholderSprite() {
        // Minion and Hero cards use the dummy minion art, and every other type uses the dummy
        // spell art.
        cardImage.sprite = cardType == CardTypeOptions.Minion || cardType == CardTypeOptions.Hero ? cardSprites.dummyMinionSprite : cardSprites.dummySpellSprite;
        placeholderText.text = rawCardData.GetLocalizedCardName();
    }

	/// <summary>
	/// Sets up the on-board look: the in-play frame, the in-play light and the card back for the
	/// owning side, chosen by the manager from isPlayer.
	/// </summary>
	public void BattleCardSetup(CardArmy mainArmy, Faction faction, bool isPlayer) {
        minionFrame.sprite = cardSprites.GetFrameInPlaySprite(rawCardData);
        UpdateLightInPlay();
        cardBack.sprite = manager.GetCardback(isPlayer);
	}

    /// <summary>
    /// Sorting is applied only when the description is shown and the holder exists. It uses the
    /// cached lastLayer and lastOrder, so call this after SetSortingLayer and SetSortingOrder for
    /// the holder to match the card. The holder needs a DepthSorting component, otherwise nothing
    /// changes.
    /// </summary>
    public void SetupMiniDesc(bool showY) {
        ShowMiniDescription(showY);
        if (showY && miniDescHolder != null) {
            SetSortingLayerOnObject(miniDescHolder.gameObject);
            SetSortingOrderOnObject(miniDescHolder.gameObject);
        }
    }

    /// <summary>
    /// Gives each card its own band of ten orders. For example, newOrder 2 gives a base of 30: the
    /// attack glow gets 29, the minion frame 32, the light 34, the stat frames and ability icon 36
    /// and 38, the ability anim 39, counters and stat texts 39, the card back 40, the shadow,
    /// damage and heal icons 41, and the damage and heal texts 42.
    /// </summary>
    public override void SetSortingOrder(int newOrder) {
        int baseOrder = (newOrder + 1) * 10;
        // Cached before the status frames are re-sorted below, because SetSortingOrderOnObject
        // reads lastOrder.
        lastOrder = baseOrder;

        base.SetSortingOrder(baseOrder);
        minionFrame.sortingOrder = baseOrder + 2;
        // The ability anim may not exist yet. When ActivateAbilityAnim creates it, it applies the
        // same +7 offset itself.
        if (canAbilityAnim != null) canAbilityAnim.sortingOrder = minionFrame.sortingOrder + 7;
        abilityIcon.sortingOrder = minionFrame.sortingOrder + 6;
        for (int i = 0; i < traitCounters.Length; i++) {
            traitCounters[i].sortingOrder = baseOrder + 9;
        }
        cardBack.sortingOrder = baseOrder + 10;
        if (cardBackShadow != null) cardBackShadow.sortingOrder = baseOrder + 11;
        // One below the base, so the can-attack glow is drawn behind the rest of this card.
        canAttackAnim.sortingOrder = baseOrder - 1;
        minionLight.sortingOrder = baseOrder + 4;
        healthFrame.sortingOrder = baseOrder + 6;
        attackFrame.sortingOrder = baseOrder + 6;
        healthText.sortingOrder = baseOrder + 9;
        attackText.sortingOrder = baseOrder + 9;
        damageIcon.sortingOrder = baseOrder + 11;
        damageText.sortingOrder = baseOrder + 12;
        healIcon.sortingOrder = baseOrder + 11;
        healText.sortingOrder = baseOrder + 12;
        // The in-battle id text always shares healText's order.
        inBattleIdText.sortingOrder = healText.sortingOrder;
        if (shieldFrame != null) SetSortingOrderOnObject(shieldFrame);
        if (bloodThirstFrame != null) SetSortingOrderOnObject(bloodThirstFrame);
        if (dropPodFrame != null) SetSortingOrderOnObject(dropPodFrame);
        if (cantAttackFrame != null) SetSortingOrderOnObject(cantAttackFrame);
        if (frontLineFrame != null) SetSortingOrderOnObject(frontLineFrame);
        if (stunnedFrame != null) SetSortingOrderOnObject(stunnedFrame);
        if (stealthFrame != null) SetSortingOrderOnObject(stealthFrame);
        if (jammedFrame != null) SetSortingOrderOnObject(jammedFrame);
        if (poisonFrame != null) SetSortingOrderOnObject(poisonFrame);        
        if (unstoppableFrame != null) SetSortingOrderOnObject(unstoppableFrame);
        if (whileInPlayFrame != null) SetSortingOrderOnObject(whileInPlayFrame);
        if (perfectionFrame != null) SetSortingOrderOnObject(perfectionFrame);
    }

    /// <summary>
    /// Moves every renderer of the card to one sorting layer and caches the name so that status
    /// frames created later can use it.
    /// </summary>
    public override void SetSortingLayer(string layerName)
    {
        lastLayer = layerName;

        base.SetSortingLayer(layerName);
        minionFrame.sortingLayerName = layerName;
        abilityIcon.sortingLayerName = layerName;
        for (int i = 0; i < traitCounters.Length; i++) {
            // TextMeshPro counters take a layer ID, so the name is converted through
            // GameStaticData.
            traitCounters[i].sortingLayerID = GameStaticData.GetLayerId(layerName);
        }
        cardBack.sortingLayerName = layerName;
        if (cardBackShadow != null) cardBackShadow.sortingLayerName = layerName;
        minionLight.sortingLayerName = layerName;
        canAttackAnim.sortingLayerName = layerName;
        if (canAbilityAnim != null) canAbilityAnim.sortingLayerName = layerName;
        damageIcon.sortingLayerName = layerName;
        healIcon.sortingLayerName = layerName;
        // Copies healText's current layer ID instead of using layerName directly.
        inBattleIdText.sortingLayerID = healText.sortingLayerID;
        if (shieldFrame != null) SetSortingLayerOnObject(shieldFrame);
        if (bloodThirstFrame != null) SetSortingLayerOnObject(bloodThirstFrame);
        if (dropPodFrame != null) SetSortingLayerOnObject(dropPodFrame);
        if (cantAttackFrame != null) SetSortingLayerOnObject(cantAttackFrame);
        if (frontLineFrame != null) SetSortingLayerOnObject(frontLineFrame);
        if (stunnedFrame != null) SetSortingLayerOnObject(stunnedFrame);
        if (stealthFrame != null) SetSortingLayerOnObject(stealthFrame);
        if (jammedFrame != null) SetSortingLayerOnObject(jammedFrame);
        if (poisonFrame != null) SetSortingLayerOnObject(poisonFrame);
        if (unstoppableFrame != null) SetSortingLayerOnObject(unstoppableFrame);
        if (whileInPlayFrame != null) SetSortingLayerOnObject(whileInPlayFrame);
        if (perfectionFrame != null) SetSortingLayerOnObject(perfectionFrame);
    }

	/// <summary>
	/// Picks which parts of the card are visible for a state. A back-facing card hides the face,
	/// removed and cemetery cards hide both, and in-play states show the unit frame in place of the
	/// card frame.
	/// </summary>
	public void SetObjectVisibility(CardStateOptions newState) {

        // Since && binds tighter than ||, the back shows for the opponent's cards in hand, whether
        // just created or not, and for any card in the deck.
        bool showOn = newState == CardStateOptions.inHand && !cardScript.isPlayer || newState == CardStateOptions.inHandJustCreated && !cardScript.isPlayer || newState == CardStateOptions.inDeck;
        // The face, here called abilityOn, shows whenever the back does not, except for removed
        // and cemetery cards, which show neither.
        bool abilityOn = !showOn && newState != CardStateOptions.removedFromGame && newState != CardStateOptions.inCemetery;
        // waitingToDie counts as in play, so a dying card keeps its status frames until
        // CleanStatusAnims is called some other way.
        bool isInPlay = newState == CardStateOptions.inPlay || newState == CardStateOptions.inPlayAttacking || newState == CardStateOptions.waitingToDie;
        
        cardBack.gameObject.SetActive(showOn);
        if (cardBackShadow != null)
            cardBackShadow.gameObject.SetActive(cardBack.gameObject.activeSelf);
        cardImage.gameObject.SetActive(abilityOn);
        // Only the plain inPlay state hides the card frame while the face is on. Name,
        // description, race, cost, light, mana and era all follow its active state below.
        cardFrame.gameObject.SetActive(abilityOn && newState != CardStateOptions.inPlay);
        if (cardNameBg != null) cardNameBg.gameObject.SetActive(cardFrame.gameObject.activeSelf);
        legionIcon.gameObject.SetActive(abilityOn);
        iconHolder.gameObject.SetActive(abilityOn && SupportMethods.IsUnitType(cardType));
		descriptionHolder.gameObject.SetActive(false);
		if (heroLore != null) heroLore.gameObject.SetActive(false);		
		minionFrame.gameObject.SetActive(abilityOn && SupportMethods.IsUnitType(cardType));
		// For unit types the minion frame is always active, but it stays transparent outside the
		// in-play states. A player's unit in hand therefore carries an invisible minion frame and
		// ability icon, while its attack and health frames still show.
		float minionAlpha = newState == CardStateOptions.inPlay || newState == CardStateOptions.inPlayAttacking || newState == CardStateOptions.inPlayTransforming ? 1 : 0;
        SupportMethods.SetSpriteAlpha(minionFrame, minionAlpha);
		SupportMethods.SetSpriteAlpha(abilityIcon, minionAlpha);
		healthFrame.gameObject.SetActive(minionFrame.gameObject.activeSelf);
		attackFrame.gameObject.SetActive(minionFrame.gameObject.activeSelf);
		nameText.gameObject.SetActive(cardFrame.gameObject.activeSelf);
		descText.gameObject.SetActive(cardFrame.gameObject.activeSelf && !string.IsNullOrEmpty(descText.text));
		raceText.gameObject.SetActive(cardFrame.gameObject.activeSelf && SupportMethods.ShowRacePlaque(rawCardData));
		costText.gameObject.SetActive(cardFrame.gameObject.activeSelf);
		healthText.gameObject.SetActive(minionFrame.gameObject.activeSelf);
		attackText.gameObject.SetActive(minionFrame.gameObject.activeSelf);
		minionLight.gameObject.SetActive(false);
		canAttackAnim.gameObject.SetActive(false);
		ActivateAbilityAnim(false);        
        // The card light marks a playable card, and only while the face frame is up.
        cardLight.gameObject.SetActive(cardFrame.gameObject.activeSelf && cardScript.canBePlayed);
		manaIcon.gameObject.SetActive(cardFrame.gameObject.activeSelf && cardScript != null && cardScript.cardType != CardTypeOptions.Hero);
		if (eraIcon != null) eraIcon.gameObject.SetActive(cardFrame.gameObject.activeSelf);

        damageText.gameObject.SetActive(false);
		damageIcon.gameObject.SetActive(false);
		healText.gameObject.SetActive(false);

        // When the face is up, trait icons are rebuilt from live card state. Otherwise every icon,
        // counter and the ability icon is forced off.
        if (abilityOn) {
            UpdateTraitIcons();
		} else {
			for (int i = 0; i < traitIcons.Length; i++) {				
				traitIcons[i].gameObject.SetActive(false);
			}
			abilityIcon.gameObject.SetActive(false);
			for (int i = 0; i < traitCounters.Length; i++) {
				traitCounters[i].gameObject.SetActive(false);
			}			
		}

        // Leaving play destroys all status frames, whether or not the traits are still active.
        if (!isInPlay) CleanStatusAnims(true);

        DisplayCreatedByText(newState);
		
    }

    /// <summary>
    /// Always hides the label first. It is shown again only for cards that have a creator, in the
    /// inHandShowing state, or for the opponent's card while it is in inHandPlaying.
    /// </summary>
    public void DisplayCreatedByText(CardStateOptions newState) {
        createdByText.gameObject.SetActive(false);
        if (cardScript.createdBy == null) return;
        if (newState == CardStateOptions.inHandShowing || (!cardScript.isPlayer && newState == CardStateOptions.inHandPlaying)) {
            createdByText.text = SupportMethods.GetCreatedByText(cardScript.createdBy.rawCardData.GetLocalizedCardName());
            createdByText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Re-sorts a frame through its DepthSorting component. Frames without one are left unchanged.
    /// </summary>
    void SetSortingOrderOnObject(GameObject targetObj) {
        if (targetObj == null) return;
        var targetScript = targetObj.GetComponent<DepthSorting>();
        if (targetScript != null) targetScript.SetSortingOrder(lastOrder);
    }

    void SetSortingLayerOnObject(GameObject targetObj) {
        if (targetObj == null) return;
        var targetScript = targetObj.GetComponent<DepthSorting>();
        if (targetScript != null) targetScript.SetSortingLayer(lastLayer);
    }        
    
    /// <summary>
    /// Used when a status frame is first created: sorts it to the card's cached order and layer,
    /// scales its particles to the card's current x scale, then starts them.
    /// </summary>
    void SetSortingOnObject(GameObject targetObj) {
        if (targetObj == null) return;
        var targetScript = targetObj.GetComponent<DepthSorting>();
        if (targetScript != null) {
            targetScript.SetSortingOrder(lastOrder);
            targetScript.SetSortingLayer(lastLayer);                                     
            targetScript.ResizeParticles(transform.localScale.x);
            targetScript.StartParticles();
        }
    }    

    /// <summary>
    /// Fades the card face out and the minion frame and ability icon in. With doAnim false the
    /// duration is 0, so the tweens finish at once.
    /// </summary>
    public void ChangeCardToMinion(bool doAnim) {
		float timeToDissolve = doAnim ? 0.2f : 0;
		float newAlpha = 0.0f;
		cardFrame.DOFade(newAlpha, timeToDissolve);
		if (cardNameBg != null) cardNameBg.DOFade(newAlpha, timeToDissolve);
        nameText.DOFade(newAlpha, timeToDissolve);
        cardNameBg.DOFade(newAlpha, timeToDissolve);
        minionFrame.DOFade(1, timeToDissolve);
        abilityIcon.DOFade(1, timeToDissolve);
        descriptionHolder.gameObject.SetActive(false);
        if (heroLore != null) heroLore.gameObject.SetActive(false);
    }

    /// <summary>
    /// Coroutine for a card leaving the board. It grows to 1.15 scale over twice
    /// timeToDissolveMinionCard and waits out that time, then fades every face and unit element
    /// over 0.3 s. The final wait of 0.45 s lets a caller that yields on this resume only after the
    /// fades have finished.
    /// </summary>
    public IEnumerator DestroyCard() {

		transform.DOScale(Vector3.one*1.15f, globalVars.timeToDissolveMinionCard * 2);
		yield return new WaitForSeconds(globalVars.timeToDissolveMinionCard * 2);

		float newAlpha = 0.0f;
		float timeToDissolve = 0.3f;
        
        cardFrame.DOFade(newAlpha, timeToDissolve);
		if (cardNameBg != null) cardNameBg.DOFade(newAlpha, timeToDissolve);
		legionIcon.DOFade(newAlpha, timeToDissolve);
		iconHolder.DOFade(newAlpha, timeToDissolve);
		descriptionHolder.gameObject.SetActive(false);
        if (heroLore != null) heroLore.gameObject.SetActive(false);
        cardImage.DOFade(newAlpha, timeToDissolve);
		costText.DOFade(newAlpha, timeToDissolve);
		nameText.DOFade(newAlpha, timeToDissolve);
		cardNameBg.DOFade(newAlpha, timeToDissolve);
		if (!string.IsNullOrEmpty(descText.text)) descText.DOFade(newAlpha, timeToDissolve);
		if (eraIcon != null) eraIcon.DOFade(newAlpha, timeToDissolve);
		manaIcon.DOFade(newAlpha, timeToDissolve);
		cardLight.DOFade(newAlpha, timeToDissolve);

		// Counters are switched off at once rather than faded.
		for (int i = 0; i < traitCounters.Length; i++) {
			traitCounters[i].gameObject.SetActive(false);
		}

		// Only unit types have stat frames and a minion frame to fade.
		if (SupportMethods.IsUnitType(cardType)) {		
			minionFrame.DOFade(newAlpha, timeToDissolve);
			abilityIcon.DOFade(newAlpha, timeToDissolve);
			healthFrame.DOFade(newAlpha, timeToDissolve);
			attackFrame.DOFade(newAlpha, timeToDissolve);
			healthText.DOFade(newAlpha, timeToDissolve);
			attackText.DOFade(newAlpha, timeToDissolve);
            raceText.DOFade(newAlpha, timeToDissolve);
        }

        // Clears all status frames, in-play anims and the summon-sickness frame while the fades
        // run.
        StopAnimsInPlay();

		yield return new WaitForSeconds(timeToDissolve * 1.5f);

    }

    /// <summary>
    /// Plays the visual and sound for a trait becoming active. Persistent traits create their frame
    /// only when the field is null and the prefab exists, so repeated calls never stack duplicates,
    /// though the sound plays on each call when playSound is true. The coroutine has no yields
    /// before its end, so it finishes on the first step.
    /// </summary>
    public IEnumerator DisplayStatusAnim(DefinedTrait status, bool playSound = true) {
		switch (status) {
            // Fast, and flank below, play their trigger anim and sound even when playSound is
            // false. They also lift summon sickness at once by refreshing the attack and ability
            // indicators.
            case DefinedTrait.fast:
                cardScript.PlayTriggerAnim(manager.battleAnims.fastAnim);
                manager.PlaySound(BattleSounds.ActivateFast);
                RemoveSummonSickness();
				break;
            case DefinedTrait.stealth:
                // The stealth frame comes from ShowStealth, which also dims any front-line frame.
                cardScript.PlayTriggerAnim(manager.battleAnims.stealthStartAnim);                
                ShowStealth();
                if (playSound) manager.PlaySound(BattleSounds.ActivateStealth);
                break;
            case DefinedTrait.stunned:
				if (stunnedFrame == null && manager.battleAnims.stunnedPrefab != null) {
					stunnedFrame = Instantiate(manager.battleAnims.stunnedPrefab, transform.position, Quaternion.identity);
                    SetupStatusFrame(stunnedFrame);                    
				}
				if (playSound) manager.PlaySound(BattleSounds.Stun);
				break;
            case DefinedTrait.jam:
				if (jammedFrame == null && manager.battleAnims.jammedPrefab != null) {
					jammedFrame = Instantiate(manager.battleAnims.jammedPrefab, transform.position, Quaternion.identity);
                    SetupStatusFrame(jammedFrame);                    
				}
				if (playSound) manager.PlaySound(BattleSounds.Jam);
				break;
            case DefinedTrait.cantAttack:
				if (cantAttackFrame == null && manager.battleAnims.cantAttackPrefab != null) {
					cantAttackFrame = Instantiate(manager.battleAnims.cantAttackPrefab, transform.position, Quaternion.identity);
                    SetupStatusFrame(cantAttackFrame);                    
				}
				if (playSound) manager.PlaySound(BattleSounds.ActivateCantAttack);
				break;
            case DefinedTrait.unstoppable:
				// These two card ids use the corax prefab, and every other card uses the general
				// unstoppable prefab.
				GameObject unstoppablePrefab = rawCardData.uniqueId == "148b130ca11554f0ba77ea8df1a6da00" || rawCardData.uniqueId == "2fcd9d5ee7bbc45938f825041bb7c0e6" ? manager.battleAnims.coraxUnstoppablePrefab : manager.battleAnims.unstoppablePrefab;
                if (unstoppableFrame == null && unstoppablePrefab != null) {
					unstoppableFrame = Instantiate(unstoppablePrefab, transform.position, Quaternion.identity);
                    SetupStatusFrame(unstoppableFrame);                    
				}
				if (playSound) manager.PlaySound(BattleSounds.ActivateUnstoppable);
				break;
            case DefinedTrait.flying:
                // Flying reuses unstoppableFrame. If an unstoppable frame already exists, no
                // flying frame is created.
                if (unstoppableFrame == null && manager.battleAnims.flyingPrefab != null) {
                    unstoppableFrame = Instantiate(manager.battleAnims.flyingPrefab, transform.position, Quaternion.identity);
                    SetupStatusFrame(unstoppableFrame);
                }
                if (playSound) manager.PlaySound(BattleSounds.ActivateFlying);
                break;
            case DefinedTrait.frontLine:
				if (frontLineFrame == null && manager.battleAnims.frontLinePrefab != null) {
					frontLineFrame = Instantiate(manager.battleAnims.frontLinePrefab, transform.position, Quaternion.identity);
                    SetupStatusFrame(frontLineFrame);
                    // A new front-line frame is dimmed to 0.4 alpha after a 0.7 s wait if the card
                    // is already stealthed. Otherwise it fades to full alpha.
                    StartCoroutine(SetFrontLineStealth(cardScript.stealth, true));
                }
				if (playSound) manager.PlaySound(BattleSounds.ActivateFrontLine);
				break;
            case DefinedTrait.poisoned:
				cardScript.PlayTriggerAnim(manager.battleAnims.poisonStartAnim);
				if (poisonFrame == null && manager.battleAnims.poisonPrefab != null) {
					poisonFrame = Instantiate(manager.battleAnims.poisonPrefab, transform.position, Quaternion.identity);
                    SetupStatusFrame(poisonFrame);
                }
				if (playSound) manager.PlaySound(BattleSounds.ActivatePoison);
				break;
            case DefinedTrait.whileInPlayAbility:
                if (whileInPlayFrame == null && manager.battleAnims.whileInPlayPrefab != null) {
                    whileInPlayFrame = Instantiate(manager.battleAnims.whileInPlayPrefab, transform.position, Quaternion.identity);
                    SetupStatusFrame(whileInPlayFrame);
                }
                if (playSound) manager.PlaySound(BattleSounds.ActivatePoison);
                break;
            case DefinedTrait.bloodThirst:
                if (bloodThirstFrame == null && manager.battleAnims.bloodThirstPrefab != null) {
                    bloodThirstFrame = Instantiate(manager.battleAnims.bloodThirstPrefab, transform.position, Quaternion.identity);
                    SetupStatusFrame(bloodThirstFrame);                    
                }
                break;
            case DefinedTrait.dropPod:
                if (dropPodFrame == null && manager.battleAnims.dropPodPrefab != null) {
                    dropPodFrame = Instantiate(manager.battleAnims.dropPodPrefab, transform.position, Quaternion.identity);
                    SetupStatusFrame(dropPodFrame);                    
                }
                if (playSound) manager.PlaySound(BattleSounds.ActivateDropPod);
                break;
            case DefinedTrait.shield:
                if (shieldFrame == null && manager.battleAnims.shieldPrefab != null) {
                    shieldFrame = Instantiate(manager.battleAnims.shieldPrefab, transform.position, Quaternion.identity);
                    SetupStatusFrame(shieldFrame);
                }
                if (playSound) manager.PlaySound(BattleSounds.ActivateShield);
                break;
            case DefinedTrait.perfection:
                break;
            case DefinedTrait.rage:
                break;
            case DefinedTrait.invulnerable:
                break;
            case DefinedTrait.corrupt:
                if (playSound) manager.PlaySound(BattleSounds.ActivatePoison);                
                break;
            case DefinedTrait.markOfChaos:
                if (playSound) manager.PlaySound(BattleSounds.ActivateMark);
                break;
            case DefinedTrait.flank:
                cardScript.PlayTriggerAnim(manager.battleAnims.flankAnim);
                manager.PlaySound(BattleSounds.ActivateFlank);
                RemoveSummonSickness();
                break;
            case DefinedTrait.sentenced:
                cardScript.PlayTriggerAnim(manager.battleAnims.sentencedStartAnim);
                manager.PlaySound(BattleSounds.ActivateSentenced);
                break;
            // These traits are recognised but have no effect here. Traits not listed at all fall
            // through to the warning.
            case DefinedTrait.giantKiller:
            case DefinedTrait.cleave:
            case DefinedTrait.berzerk:
            case DefinedTrait.maintenance:
            case DefinedTrait.poisonous:
            case DefinedTrait.survivor:
            case DefinedTrait.survivorSpent:
            case DefinedTrait.relentless:
            case DefinedTrait.sacrifice:
				break;
			default:
				CustomDebug.LogWarning("DisplayStatusAnim not implemented for status: " + status);
				break;
		}

		// Every status change refreshes the in-play light sprite, which is chosen from the card's
		// current state.
		UpdateLightInPlay();

        yield break;
	}

    /// <summary>
    /// Re-evaluates the attack glow and ability anim from CanActNow and CanUseAbilityNow, then
    /// fades the minion light in with an elastic ease.
    /// </summary>
    void RemoveSummonSickness() {
        canAttackAnim.gameObject.SetActive(cardScript.CanActNow());
        ActivateAbilityAnim(cardScript.CanUseAbilityNow());
        minionLight.DOFade(1, manager.globalVars.timeDisplayAbility).SetEase(Ease.OutElastic);
    }

    /// <summary>
    /// Turns the usable-ability marker on or off. Turning it off destroys the marker when the
    /// ability needs loading, so a later activation instantiates it again and picks the loaded or
    /// unloaded prefab from the current state. For other abilities the marker is only hidden and
    /// then reused.
    /// </summary>
    public void ActivateAbilityAnim(bool activateY) {
        if (activateY == false) {            
            if (canAbilityAnim != null) {
                if (cardScript.hasActiveAbility && cardScript.rawCardData.activeAbility.needsLoading) {
                    Destroy(canAbilityAnim);
                } else {
                    canAbilityAnim.gameObject.SetActive(false);
                }                
            }
        } else {

            if (canAbilityAnim != null) {
                canAbilityAnim.gameObject.SetActive(true);          
            }   else {
                // rawCardData.activeAbility is read without a check, so activating requires the
                // card to have one.
                GameObject prefab = cardScript.rawCardData.activeAbility.needsLoading && cardScript.activeAbilityLoaded ? manager.battleAnims.abilityLoadedUsableAnim : manager.battleAnims.abilityUsableAnim;
                if (prefab == null) {
                    CustomDebug.LogWarning("Can't find active ability anim");
                    return;
                }

                GameObject obj = Instantiate(prefab, abilityIcon.transform.position, Quaternion.identity);
                if (obj != null) canAbilityAnim = obj.GetComponent<SpriteRenderer>();
                if (canAbilityAnim == null) {
                    CustomDebug.LogWarning("Can't load active ability anim");
                    return;
                }

                canAbilityAnim.transform.SetParent(abilityIcon.transform);
                canAbilityAnim.transform.localScale = Vector3.one*0.9f;
                // The same offset that SetSortingOrder uses, so a marker created between sorting
                // calls still sits above the minion frame.
                canAbilityAnim.sortingOrder = minionFrame.sortingOrder + 7;
                canAbilityAnim.sortingLayerName = minionFrame.sortingLayerName;
                // Spins the marker endlessly, one full turn per attackAnimRotTime, with linear
                // incremental loops so that each turn continues from the last.
                canAbilityAnim.transform.DORotate(new Vector3(0, 0, 360f), manager.globalVars.attackAnimRotTime, RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
            }            
        } 
    }

    public void UpdateLightInPlay() {
        minionLight.sprite = cardSprites.GetLightInPlaySprite(cardScript);
    }

    /// <summary>
    /// Fades every sprite in the front-line frame over 0.2 s, to 0.4 alpha under stealth and back
    /// to 1 otherwise. The optional 0.7 s wait is used only when the frame has just been created.
    /// </summary>
    IEnumerator SetFrontLineStealth(bool activeStealth, bool waitForFlicker = false) {
        if (frontLineFrame == null) yield break;

        float targetAlpha = activeStealth ? 0.4f : 1;
        var images = frontLineFrame.GetComponentsInChildren<SpriteRenderer>();

        if (waitForFlicker) yield return new WaitForSeconds(0.7f);

        if (images != null && images.Length > 0) {
            for (int i = 0; i < images.Length; i++) {
                images[i].DOFade(targetAlpha, 0.2f);
            }
        } else {
            CustomDebug.LogWarning("Can't find front line frame");
        }
    }

    /// <summary>
    /// Tears down the visual for a trait that has ended. For stealth, the coroutine waits 0.2 s
    /// only if the exit trigger anim actually played, and then restores front-line alpha.
    /// </summary>
    public IEnumerator RemoveStatusAnim(DefinedTrait status, int param = 0) {
        switch (status) {
            case DefinedTrait.stealth:
                if (stealthFrame != null) {
                    Destroy(stealthFrame);
                    if (cardScript.PlayTriggerAnim(manager.battleAnims.stealthExitAnim)) {
                        yield return new WaitForSeconds(0.2f);
                    }
                    StartCoroutine(SetFrontLineStealth(false));                    
                }
                break;
            case DefinedTrait.stunned:
                if (stunnedFrame != null) Destroy(stunnedFrame);
                break;
            case DefinedTrait.jam:
                if (jammedFrame != null) Destroy(jammedFrame);
                break;
            case DefinedTrait.cantAttack:
                if (cantAttackFrame != null) Destroy(cantAttackFrame);
                break;
            case DefinedTrait.frontLine:
                if (frontLineFrame != null) Destroy(frontLineFrame);
                break;
            case DefinedTrait.unstoppable:
                if (unstoppableFrame != null) Destroy(unstoppableFrame);
                break;
            case DefinedTrait.flying:
                // Flying and unstoppable share one frame, so removing either one destroys the
                // frame shown for both.
                if (unstoppableFrame != null) Destroy(unstoppableFrame);
                break;
            case DefinedTrait.poisoned:
                if (poisonFrame != null) Destroy(poisonFrame);
                break;
            case DefinedTrait.bloodThirst:
                if (bloodThirstFrame != null) Destroy(bloodThirstFrame);
                break;
            case DefinedTrait.dropPod:
                if (dropPodFrame != null) {
                    Destroy(dropPodFrame);
                    // param selects the drop-pod ending: 1 plays the destroy sound and anim, and
                    // any other value, including the default 0, plays the open sound and anim.
                    switch (param) {
                        default:
                            manager.PlaySound(BattleSounds.ActivateDropPodOpen);
                            cardScript.PlayTriggerAnim(manager.battleAnims.dropPodOpenAnim);
                            break;
                        case 1:
                            manager.PlaySound(BattleSounds.ActivateDropPodDestroy);
                            cardScript.PlayTriggerAnim(manager.battleAnims.dropPodDestroyAnim);
                            break;
                    }
                }
                break;
            case DefinedTrait.shield:
                if (shieldFrame != null) Destroy(shieldFrame);
                break;
            case DefinedTrait.whileInPlayAbility:
                if (whileInPlayFrame != null) Destroy(whileInPlayFrame);
                break;
            case DefinedTrait.invulnerable:
                break;
            case DefinedTrait.giantKiller:
            case DefinedTrait.cleave:
            case DefinedTrait.berzerk:
            case DefinedTrait.maintenance:
            case DefinedTrait.poisonous:
            case DefinedTrait.survivor:
            case DefinedTrait.survivorSpent:
            case DefinedTrait.sentenced:
                break;
            default:
                CustomDebug.LogWarning("RemoveStatusAnim not implemented for status: " + status);
                break;            
        }

        UpdateLightInPlay();

        yield break;
    }

	/// <summary>
	/// Without clearAll, destroys only the frames whose trait is no longer current on cardScript.
	/// With clearAll, destroys every status frame. The unstoppable frame survives while either
	/// unstoppable or flying is current. The perfection frame is removed in both modes, while
	/// mulligan and summon-sickness frames are left alone.
	/// </summary>
	public void CleanStatusAnims(bool clearAll = false) {
		if (shieldFrame != null) if (!cardScript.currentShield || clearAll) Destroy(shieldFrame);
        if (bloodThirstFrame != null) if (!cardScript.currentBloodThirst || clearAll) Destroy(bloodThirstFrame);        
        if (dropPodFrame != null) if (!cardScript.currentDropPod || clearAll) Destroy(dropPodFrame);
        if (unstoppableFrame != null) if ((!cardScript.currentUnstoppable && !cardScript.currentFlying) || clearAll) Destroy(unstoppableFrame);        
        if (cantAttackFrame != null) if (!cardScript.currentCantAttack || clearAll) Destroy(cantAttackFrame);
		if (frontLineFrame != null) if (!cardScript.currentFrontLine || clearAll) Destroy(frontLineFrame);
		if (stunnedFrame != null) if (!cardScript.stunned || clearAll) Destroy(stunnedFrame);
		if (stealthFrame != null) if (!cardScript.stealth || clearAll) Destroy(stealthFrame);
		if (jammedFrame != null) if (!cardScript.jammed || clearAll) Destroy(jammedFrame);
		if (poisonFrame != null) if (!cardScript.currentPoisoned || clearAll) Destroy(poisonFrame);
        if (whileInPlayFrame != null) if (!cardScript.currentWhileInPlay || clearAll) Destroy(whileInPlayFrame);                
        StopShowingPerfection();
        UpdateLightInPlay();
	}

	/// <summary>
	/// Creates the frame only once and parents it to the card. Unlike status frames, it gets no
	/// scale, rotation or sorting reset.
	/// </summary>
	public void StartSummonSicknessAnim() {
		if (summonSicknessFrame != null) return;
		summonSicknessFrame = Instantiate(manager.battleAnims.summonSicknessAnim, transform.position, Quaternion.identity);
		summonSicknessFrame.transform.SetParent(transform);
	}

	public void StopSummonSicknessAnim() {
		if (summonSicknessFrame != null) Destroy(summonSicknessFrame);
	}

    /// <summary>
    /// Creates the perfection frame once and then scales its particles to the card's current size.
    /// </summary>
    public void ShowPerfection() {
        if (perfectionFrame == null && manager.battleAnims.perfectionActivePrefab != null) {
            perfectionFrame = Instantiate(manager.battleAnims.perfectionActivePrefab, transform.position, Quaternion.identity);
            SetupStatusFrame(perfectionFrame);
            UpdateCardSize();
        }
    }

    public void StopShowingPerfection() {
        if (perfectionFrame != null) Destroy(perfectionFrame);
    }

	/// <summary>
	/// The front-line dimming starts only when a new stealth frame is created, not when one already
	/// exists.
	/// </summary>
	public void ShowStealth() {
		if (stealthFrame == null && manager.battleAnims.stealthPrefab != null) {
			stealthFrame = Instantiate(manager.battleAnims.stealthPrefab, transform.position, Quaternion.identity);
			SetupStatusFrame(stealthFrame);
            StartCoroutine(SetFrontLineStealth(true));
        }
	}

	public void StopShowingStealth() {
		if (stealthFrame != null) Destroy(stealthFrame);
	}

	/// <summary>
	/// Only the perfection frame's particles follow the card scale. Call this after the card's
	/// localScale changes.
	/// </summary>
	public void UpdateCardSize() {
        if (perfectionFrame != null) {
            var order = perfectionFrame.GetComponent<DepthSorting>();
            if (order != null) order.ResizeParticles(transform.localScale.x);
        }
	}

	/// <summary>
	/// Rebuilds the trait icon row for unit cards. All icons and counters are hidden, the trait
	/// list is recomputed, and the first traitIcons.Length traits are shown in list order, with any
	/// extra traits dropped. For example, a list of markOfChaos and then cleave with currentCleave
	/// 2 shows the mark count on icon 0 and "2" on icon 1.
	/// </summary>
	public void UpdateTraitIcons() {

        if (!SupportMethods.IsUnitType(cardType)) return;

		for (int i = 0; i < traitIcons.Length; i++) {			
			traitIcons[i].gameObject.SetActive(false);
		}
		for (int i = 0; i < traitCounters.Length; i++) {
			traitCounters[i].gameObject.SetActive(false);
		}

        // The result is kept in traitList because HighlightIcon searches it later.
        traitList = GetAbilityListInPlayForIcons();

		for (int i = 0; i < traitList.Count && i < traitIcons.Length; i++) {
			traitIcons[i].sprite = cardSprites.GetTraitIconSprite(traitList[i]);
			traitIcons[i].gameObject.SetActive(true);
			// Only mark of chaos, cleave, survivor and sentenced show a number. Other traits show
			// the icon with no counter.
			if (traitCounters.Length > i) {					  
				switch (traitList[i]) {
					case DefinedTrait.markOfChaos:
                        traitCounters[i].text = cardScript.currentMarkOfChaos.ToString();
						traitCounters[i].gameObject.SetActive(true);
						break;
					case DefinedTrait.cleave:
						traitCounters[i].text = cardScript.currentCleave.ToString();
						traitCounters[i].gameObject.SetActive(true);
						break;
					case DefinedTrait.survivor:
						traitCounters[i].text = cardScript.currentSurvivor.ToString();
						traitCounters[i].gameObject.SetActive(true);
						break;					
					case DefinedTrait.sentenced:
						traitCounters[i].text = cardScript.currentSentenced.ToString();
						traitCounters[i].gameObject.SetActive(true);
						break;
                    default:
                        break;
                }
			}
		}

        // The icon holder always shows out of play, but in play it shows only if at least one
        // trait icon exists.
        iconHolder.gameObject.SetActive(!cardScript.IsInPlay() || traitList.Count > 0);

        if (cardScript.showCustomAbility) {
            abilityIcon.sprite = cardSprites.GetAbilityIconSprite(cardScript);
			abilityIcon.gameObject.SetActive(true);            
		} else {
			abilityIcon.gameObject.SetActive(false);
		}

	}

	/// <summary>
	/// Pulses the icon for a trait up to 1.6 times its base scale over 0.25 s and back. The base
	/// scale is read from the first icon on the first call, so traitIcons must not be empty. The
	/// list built by GetAbilityListInPlayForIcons holds each trait at most once.
	/// </summary>
	public void HighlightIcon(DefinedTrait trait) {
        if (iconSize == 0) iconSize = traitIcons[0].transform.localScale.x;
        float maxScale = 1.6f;
		float highlightTime = 0.5f;
        // Any running pulse is killed and all icons reset to base size first, so an interrupted
        // pulse cannot leave an icon enlarged.
        if (highlightIconAnim != null) {
            highlightIconAnim.Kill();
            ResetIconSize();
        }
		for (int i = 0; i < traitList.Count && i < traitIcons.Length; i++) {
			if (traitList[i] == trait) {
				highlightIconAnim = traitIcons[i].transform.DOScale(Vector3.one * maxScale * iconSize, highlightTime/2).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutCubic);
			}
		}
	}

    void ResetIconSize() {
        if (iconSize > 0) {
            for (int i = 0; i < traitIcons.Length; i++) {                
                traitIcons[i].transform.localScale = Vector3.one * iconSize;                
            }
        }
    }

    /// <summary>
    /// Pulses the ability icon to an absolute scale of 1.8 and back over 0.5 s in total, and only
    /// when the icon is active.
    /// </summary>
    public void HighlightAbility() {
        float maxScale = 1.8f;
        float highlightTime = 0.5f;
        if (abilityIcon.gameObject.activeSelf) {
            abilityIcon.transform.DOScale(Vector3.one * maxScale, highlightTime/2).SetLoops(2, LoopType.Yoyo).SetEase(Ease.OutCubic);
        }
    }

    /// <summary>
    /// Flashes the blood-thirst sprite towards 0.3 alpha. Six yoyo loops of 0.15 s give three
    /// blinks in 0.9 s and end on the starting alpha.
    /// </summary>
    public void HighlightBloodThirst() {
        if (bloodThirstFrame == null) return;
        var sprite = bloodThirstFrame.GetComponentInChildren<SpriteRenderer>();
        if (sprite != null) {
            sprite.DOFade(0.3f, 0.15f).SetLoops(6, LoopType.Yoyo).SetEase(Ease.InOutCirc);
        }
    }

    /// <summary>
    /// Instantiates the mulligan button on the card and hands it the CardScript through
    /// MulliganFrame.SetupMulligan. The prefab must exist and carry a MulliganFrame component.
    /// </summary>
    public void SetupMulliganButton() {
        if (manager.battleAnims.mulliganButtonPrefab == null) CustomDebug.LogError("mulliganButtonPrefab = null");
        GameObject obj = Instantiate(manager.battleAnims.mulliganButtonPrefab, transform.position, Quaternion.identity);
        SetupStatusFrame(obj);

        obj.transform.localScale = Vector3.one;
        mulliganButtonFrame = obj.GetComponent<MulliganFrame>();
        mulliganButtonFrame.SetupMulligan(cardScript);
    }

    /// <summary>
    /// Selecting creates the highlight frame only once but plays the select sound on every call.
    /// Deselecting destroys the frame if there is one.
    /// </summary>
    public void SetAsMulliganSelected(bool isSelected) {
        if (isSelected) {
            if (mulliganSelectedFrame == null && manager.battleAnims.mulliganSelectedPrefab != null) {
                mulliganSelectedFrame = Instantiate(manager.battleAnims.mulliganSelectedPrefab, transform.position, Quaternion.identity);
                SetupStatusFrame(mulliganSelectedFrame);
            }
            manager.PlaySound(BattleSounds.SelectCard);
        } else {
            if (mulliganSelectedFrame != null) Destroy(mulliganSelectedFrame);
        }
    }

    /// <summary>
    /// Removes both mulligan overlays. The button is a component, so its whole GameObject is
    /// destroyed.
    /// </summary>
    public void FinishMulligan() {
        if (mulliganSelectedFrame != null) Destroy(mulliganSelectedFrame);
        if (mulliganButtonFrame != null) Destroy(mulliganButtonFrame.gameObject);
    }

    /// <summary>
    /// Status frames are cleared before the null check, so they go even when no in-play anim list
    /// exists. In that case the summon-sickness frame is not stopped here.
    /// </summary>
    public void StopAnimsInPlay() {
        CleanStatusAnims(true);
		if (activeAnimsInPlay == null) return;
        // Walks backwards while destroying immediately, then clears the list once.
        for (int i = activeAnimsInPlay.Count - 1; i >= 0; i--) {
			DestroyImmediate(activeAnimsInPlay[i]);
		}
        StopSummonSicknessAnim();
        activeAnimsInPlay.Clear();
    }

    /// <summary>
    /// Builds the ordered trait list behind the icon row, with each trait added at most once. Mark
    /// of chaos goes first so it takes slot 0 whenever present. Keyword traits such as front line,
    /// shield and stealth are listed only while the card is out of play. In play, several of them
    /// are shown by status frames from DisplayStatusAnim instead.
    /// </summary>
    List<DefinedTrait> GetAbilityListInPlayForIcons() {
		List<DefinedTrait> list = new List<DefinedTrait>();
		if (cardScript.currentMarkOfChaos > 0) list.Add(DefinedTrait.markOfChaos);
		if (!cardScript.IsInPlay()) {
			if (cardScript.hasActiveAbility) list.Add(DefinedTrait.activeAbility);
            if (cardScript.rawCardData.HasCustomAbility()) list.Add(DefinedTrait.passiveAbility);
            if (rawCardData.HasRally() && !rawCardData.hideRally) list.Add(DefinedTrait.rally);
            // Perfection is left out while the card is jammed.
            if (rawCardData.HasPerfection() && !cardScript.jammed) list.Add(DefinedTrait.perfection);
			if (cardScript.currentFrontLine) list.Add(DefinedTrait.frontLine);
			if (cardScript.currentCantAttack) list.Add(DefinedTrait.cantAttack);
			if (cardScript.currentFast) list.Add(DefinedTrait.fast);
            if (cardScript.currentFlank) list.Add(DefinedTrait.flank);
            // Flying is shown with the unstoppable icon.
            if (cardScript.currentUnstoppable || cardScript.currentFlying) list.Add(DefinedTrait.unstoppable);            
            if (cardScript.currentShield) list.Add(DefinedTrait.shield);
            if (cardScript.stealth) list.Add(DefinedTrait.stealth);
            if (cardScript.currentBloodThirst) list.Add(DefinedTrait.bloodThirst);
            if (cardScript.currentDropPod) list.Add(DefinedTrait.dropPod);                                             
        }
        if (cardScript.currentSentenced > 0) list.Add(DefinedTrait.sentenced);
        if (cardScript.currentBattleHonour) list.Add(DefinedTrait.battleHonour);
        if (cardScript.currentRage) list.Add(DefinedTrait.rage);        
        if (cardScript.currentBacklash) list.Add(DefinedTrait.backlash);
        if (cardScript.currentCleave > 0) list.Add(DefinedTrait.cleave);                
        if (cardScript.currentBerzerk) list.Add(DefinedTrait.berzerk);
        if (cardScript.currentMaintenance > 0) list.Add(DefinedTrait.maintenance);
        if (cardScript.currentPoisonous) list.Add(DefinedTrait.poisonous);
        if (cardScript.currentSneak) list.Add(DefinedTrait.sneak);
		if (cardScript.currentInvulnerable) list.Add(DefinedTrait.invulnerable);
		if (cardScript.currentCorrupt) list.Add(DefinedTrait.corrupt);
		if (cardScript.currentSurvivor > 0) list.Add(DefinedTrait.survivor);
        if (cardScript.survivorSpent) list.Add(DefinedTrait.survivorSpent);
        if (cardScript.currentRelentless) list.Add(DefinedTrait.relentless);
        if (cardScript.currentSacrifice) list.Add(DefinedTrait.sacrifice);
        return list;
	}

    /// <summary>
    /// Parents a new status frame to the card and resets its local scale and rotation so it matches
    /// the card's size and facing. It then applies the cached sorting and starts its particles.
    /// </summary>
    void SetupStatusFrame(GameObject newFrame) {
        newFrame.transform.SetParent(transform);
        newFrame.transform.localScale = Vector3.one;
        newFrame.transform.localRotation = Quaternion.identity;
        SetSortingOnObject(newFrame);
    }
    
}
