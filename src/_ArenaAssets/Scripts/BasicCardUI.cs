/*
 * Fills a card's front from its card data, using sprite renderers and TextMeshPro labels, and
 * drives the sliding description panel, an optional hero lore panel, a mini description popup and
 * touch callbacks. SetRawCardData must run first: it stores the card that cardName, cardRarity,
 * cardType and the trait icons read, and it creates the lore panel that ShowDescription and
 * HideDescription move and hide. ShowDescription slides the description and lore panels to
 * opposite sides, and HideDescription stops that slide. SetupCollider stores the callbacks that
 * the touch handlers invoke and records the collider size that ColliderBigSize restores.
 * SetSortingOrder stacks every part at a fixed offset from one base order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;

/// <summary>
/// Implements ItemUiInterface: GetItemType reports a card and GetRarity returns the stored card's
/// rarity.
/// </summary>
public class BasicCardUI : MonoBehaviour, ItemUiInterface {
	public SpriteRenderer cardImage;
	public SpriteRenderer cardFrame;
	public SpriteRenderer cardNameBg;
	public SpriteRenderer legionIcon;
	public SpriteRenderer iconHolder;
	public SpriteRenderer descriptionHolder;
	public SpriteRenderer healthFrame;
	public SpriteRenderer attackFrame;
	public TextMeshPro nameText;
	public TextMeshPro costText;
	public TextMeshPro descText;
	public TextMeshPro fullNameText;
	public TextMeshPro raceText;
	public SpriteRenderer raceTextBg;
	public TextMeshPro armyText;
	public TextMeshPro healthText;
	public TextMeshPro attackText;
	public SpriteRenderer cardLight;
	public SpriteRenderer manaIcon;
	public SpriteRenderer eraIcon;

	public SpriteRenderer[] traitIcons;

	public GameObject newText;
	/// <summary>
	/// Created lazily by SetupMiniDescription from miniDescHolderPrefab and destroyed by
	/// ShowMiniDescription(false), so null means no popup currently exists.
	/// </summary>
	protected MiniDescriptionUI miniDescHolder;
	[DelayedAssetType(typeof(MiniDescriptionUI))]
	public DelayedAsset miniDescHolderPrefab;

	/// <summary>
	/// Optional label: SetRawCardData hides it only when assigned, while SetGemsChange uses it
	/// without a check.
	/// </summary>
	public TextMeshPro changedAmountText;

	/// <summary>
	/// Both values are DOTween times in seconds, used by ShowDescription for the slide's start
	/// delay and length.
	/// </summary>
	private const float showDelay = 0.2f;
	private const float showDuration = 0.2f;

	/// <summary>
	/// Assigned only by SetRawCardData. cardRarity, cardType and attackDamageType read it without a
	/// null check, so they throw before the first SetRawCardData call; cardName returns an empty
	/// string instead.
	/// </summary>
	public RawCardScript rawCardData {
		get;
		private set;
	}

	public string cardName {
		get {
			if(rawCardData != null) {
				return rawCardData.GetLocalizedCardName();
			}
			return string.Empty;
		}
	}

	public int cardRarity {
		get {
			return rawCardData.cardRarity;
		}
	}

	public CardTypeOptions cardType {
		get {
			return rawCardData.cardType;
		}
	}

	public DamageType attackDamageType {
		get {
			return rawCardData.attackDamageType;
		}
	}

	/// <summary>
	/// If not assigned in the inspector, SetRawCardData looks it up among descriptionHolder's
	/// children; SetSortingOrder only sets its order when one was found.
	/// </summary>
	public TMP_SubMesh iconArmy;

	public bool newCardLabelVisible {
		get;
		set;
	}

	public virtual ObtainableItemType GetItemType() {
		return ObtainableItemType.card;
	}

	/// <summary>
	/// Overwrites every label and sprite from the card, so a reused view shows no leftovers from
	/// its previous card. albumcard keeps whatever frame sprite the renderer already has. showLore
	/// only has an effect for heroes that have a heroLoreObject prefab.
	/// </summary>
	public virtual void SetRawCardData(RawCardScript card, CardSprites cardSprites , bool albumcard = false, bool showLore = false) {
		rawCardData = card;

		if(changedAmountText) {
			changedAmountText.gameObject.SetActive(false);
		}

		// Heroes show no mana cost, so both the cost text and the mana icon are hidden for them.
		bool isHero = card.cardType == CardTypeOptions.Hero;

		SupportMethods.SetTerm(nameText, card.GetCardNameTerm());
		costText.text = card.manaCost.ToString();
		costText.gameObject.SetActive(!isHero);
		if(manaIcon != null) {
			manaIcon.gameObject.SetActive(!isHero);
		}

		descText.text = card.GetLocalizedCombinedCardDesc();

		// An empty localized description hides the text object rather than leaving an empty label.
		if(string.IsNullOrEmpty(descText.text)) {
			descText.gameObject.SetActive(false);
		} else {
			descText.gameObject.SetActive(true);
		}

		// The description panel always starts hidden; only ShowDescription or
		// ShowDescriptionInmediate reveal it.
		descriptionHolder.gameObject.SetActive(false);
		healthText.text = card.maxHealth.ToString();
		attackText.text = card.attack.ToString();

		if(eraIcon != null) {
			eraIcon.sprite = cardSprites.GetExpansionSprite(card.expansionPack);
		}

		cardLight.sprite = cardSprites.GetCardLightSprite(card.cardType, card.cardRarity);


		fullNameText.text = card.GetLocalizedCardNameFull();
		raceText.text = GameStaticData.CardRaceToString(card);
		// The TextMeshPro sprite tag is named after the army value and is followed by the
		// localized army name; TextMeshPro draws such inline sprites through a TMP_SubMesh child.
		armyText.text = "<sprite name=" + card.cardArmy + "> " + GameStaticData.CardArmyToString(card.cardArmy);

		raceText.gameObject.SetActive(SupportMethods.ShowRacePlaque(card));

		// The frame colour is still set from the rarity further down, even for album cards.
		if(!albumcard) {
			cardFrame.sprite = cardSprites.GetCardFrameSprite(card.cardType, card.cardRarity);
		}
		legionIcon.sprite = cardSprites.GetCardOverSprite(card);
		iconHolder.sprite = cardSprites.GetIconHolder(card);

		bool isUnitType = SupportMethods.IsUnitType(card.cardType);
		healthFrame.gameObject.SetActive(isUnitType);
		attackFrame.gameObject.SetActive(isUnitType);

		healthText.gameObject.SetActive(isUnitType);
		attackText.gameObject.SetActive(isUnitType);

		// The icon holder is shown for minions only, even though the health and attack frames are
		// shown for every unit type.
		iconHolder.gameObject.SetActive(false);
		if(cardType == CardTypeOptions.Minion) {
			iconHolder.gameObject.SetActive(true);
		}
		
		cardFrame.color = cardSprites.GetRarityColor(card.cardRarity);

		// Placeholder art is swapped only when the card is flagged and the global flag is on:
		// minions and heroes get the dummy minion sprite, and all other types get the dummy spell
		// sprite.
		if(card.placeholderArt && GameStaticData.showPlaceholderSign) {
			switch(cardType) {
				case CardTypeOptions.Minion:
				case CardTypeOptions.Hero:
					cardImage.sprite = cardSprites.dummyMinionSprite;
				break;
				default:
				cardImage.sprite = cardSprites.dummySpellSprite;
				break;
			}
		} else {
			cardImage.sprite = card.cardSprite;
		}
		
		
		if(newText != null) {
			newText.SetActive(false);
		}

		// Every slot is cleared first, so a card with fewer traits does not keep icons left over
		// from an earlier card.
		for(int i = 0; i < traitIcons.Length; i++) {
			traitIcons[i].gameObject.SetActive(false);
		}

		traitList = GetTraitListForCardIcons(card);

		// Only minions show trait icons. Extra traits are dropped in list order: with 5 traits and
		// 3 slots, the first 3 from GetTraitListForCardIcons are shown. traitList is still stored
		// for other card types.
		if(cardType == CardTypeOptions.Minion) {
			for(int i = 0; i < traitList.Count && i < traitIcons.Length; i++) {
				traitIcons[i].sprite = cardSprites.GetTraitIconSprite(traitList[i]);
				traitIcons[i].gameObject.SetActive(true);
			}
		}

		if(iconArmy == null) {
			iconArmy = descriptionHolder.GetComponentInChildren<TMP_SubMesh>();
		}

		// The lore panel is instantiated once per view, placed at the card's local origin and kept
		// hidden until ShowDescription. Later calls only retranslate its text, using a key built
		// from the card's uniqueId.
		if(isHero && showLore && heroLoreObject != null) {
			if(heroLore == null) {
				heroLore = GameObject.Instantiate(heroLoreObject);
				heroLore.transform.SetParent(transform);
				heroLore.transform.localPosition = Vector3.zero;
				heroLore.gameObject.SetActive(false);
			}
			heroLore.GetComponentInChildren<TextMeshPro>().text = I2.Loc.LocalizationManager.GetTranslation("Warlord_Lore/"+ card.uniqueId);
		}
	}

	/// <summary>
	/// Instantiates the popup from the prefab on first use and logs an error and returns if there
	/// is still none. The popup then copies the card image's sorting layer, layer and sorting order
	/// so that it draws in the same space as the card.
	/// </summary>
	private void SetupMiniDescription() {
		if(miniDescHolder == null && miniDescHolderPrefab != null) {
			miniDescHolder = GameObject.Instantiate(miniDescHolderPrefab.Load() as MiniDescriptionUI);
		}

		if(miniDescHolder == null) {
			CustomDebug.LogError(string.Empty);
			return;
		}

		miniDescHolder.Setup(rawCardData);
		miniDescHolder.transform.SetParent(transform);
		miniDescHolder.transform.localPosition = Vector3.zero;
		miniDescHolder.transform.localScale = Vector3.one;
		GameStaticData.SetSortingLayerRecursively(miniDescHolder.gameObject, cardImage.sortingLayerName);
		GameStaticData.SetLayerRecursively(miniDescHolder.gameObject, cardImage.gameObject.layer);
		miniDescHolder.SetSortingOrder(cardImage.sortingOrder);
	}

	/// <summary>
	/// Deactivates the front-side renderers and labels, including the lore panel and all trait
	/// icons.
	/// </summary>
	protected void HideCardFront() {
		cardImage.gameObject.SetActive(false);
		cardFrame.gameObject.SetActive(false);
		if(cardNameBg != null) {
			cardNameBg.gameObject.SetActive(false);
		}
		
		legionIcon.gameObject.SetActive(false);
		iconHolder.gameObject.SetActive(false);
		descriptionHolder.gameObject.SetActive(false);
		if(heroLore != null) {
			heroLore.gameObject.SetActive(false);
		}

		healthFrame.gameObject.SetActive(false);
		attackFrame.gameObject.SetActive(false);
		nameText.gameObject.SetActive(false);
		costText.gameObject.SetActive(false);
		healthText.gameObject.SetActive(false);
		attackText.gameObject.SetActive(false);
		cardLight.gameObject.SetActive(false);
		if(newText != null) {
			newText.gameObject.SetActive(false);
		}

		for(int i = 0; i < traitIcons.Length; i++) {
			traitIcons[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The order of the checks sets the icon order, and so which traits survive when slots run out.
	/// Flying also maps to the unstoppable icon; cleave, maintenance and survivor count only when
	/// above zero; perfection counts for either the self or the others variant.
	/// </summary>
	private List<DefinedTrait> GetTraitListForCardIcons(RawCardScript cardToDisplay) {
		List<DefinedTrait> result = new List<DefinedTrait>();

		if(cardToDisplay.hasActiveAbility) {
			result.Add(DefinedTrait.activeAbility);
		}
		if(cardToDisplay.HasCustomAbility()) {
			result.Add(DefinedTrait.passiveAbility);
		}
		if(cardToDisplay.HasRally() && !rawCardData.hideRally) {
			result.Add(DefinedTrait.rally);
		}
		if(cardToDisplay.HasPerfection() || cardToDisplay.HasPerfectionOthers()) {
			result.Add(DefinedTrait.perfection);
		}
		if(cardToDisplay.frontLine) {
			result.Add(DefinedTrait.frontLine);
		}
		if(cardToDisplay.cantAttack) {
			result.Add(DefinedTrait.cantAttack);
		}
		if(cardToDisplay.fast) {
			result.Add(DefinedTrait.fast);
		}
		if(cardToDisplay.unstoppable || cardToDisplay.flying) {
			result.Add(DefinedTrait.unstoppable);
		}
		if(cardToDisplay.shield) {
			result.Add(DefinedTrait.shield);
		}
		if(cardToDisplay.stealth) {
			result.Add(DefinedTrait.stealth);
		}
		if(cardToDisplay.bloodThirst) {
			result.Add(DefinedTrait.bloodThirst);
		}
		if(cardToDisplay.dropPod) {
			result.Add(DefinedTrait.dropPod);
		}
		if(cardToDisplay.HasBattleHonour()) {
			result.Add(DefinedTrait.battleHonour);
		}
		if(cardToDisplay.HasRage()) {
			result.Add(DefinedTrait.rage);
		}
		if(cardToDisplay.HasBacklash()) {
			result.Add(DefinedTrait.backlash);
		}
		if(cardToDisplay.cleave > 0) {
			result.Add(DefinedTrait.cleave);
		}
		if(cardToDisplay.berzerk) {
			result.Add(DefinedTrait.berzerk);
		}
		if(cardToDisplay.maintenance > 0) {
			result.Add(DefinedTrait.maintenance);
		}
		if(cardToDisplay.poisonous) {
			result.Add(DefinedTrait.poisonous);
		}
		if(cardToDisplay.sneak) {
			result.Add(DefinedTrait.sneak);
		}
		if(cardToDisplay.invulnerable) {
			result.Add(DefinedTrait.invulnerable);
		}
		if(cardToDisplay.corrupt) {
			result.Add(DefinedTrait.corrupt);
		}
		if(cardToDisplay.survivor > 0) {
			result.Add(DefinedTrait.survivor);
		}
		if(cardToDisplay.HasRelentless()) {
			result.Add(DefinedTrait.relentless);
		}
		if(cardToDisplay.flank) {
			result.Add(DefinedTrait.flank);
		}
		if(cardToDisplay.HasSacrifice()) {
			result.Add(DefinedTrait.sacrifice);
		}

		return result;
	}

	/// <summary>
	/// Passing false stops the popup's animation and destroys it at once. Passing true creates the
	/// popup if it is missing, and autoShow skips its ShowUpAnim.
	/// </summary>
	public void ShowMiniDescription(bool show, bool autoShow = false) {
		if(!show) {
			if(miniDescHolder != null) {
				miniDescHolder.StopAnim();
				DestroyImmediate(miniDescHolder.gameObject);
			}
			return;
		}

		if(miniDescHolder == null) {
			SetupMiniDescription();
		}

		if(!autoShow) {
			miniDescHolder.ShowUpAnim();
		}
	}

	/// <summary>
	/// Resets the panel to the local origin, then tweens x to -2 (leftMove) or 2 after showDelay,
	/// or with no delay when skipDelay is set. done is invoked when the tween completes. The lore
	/// panel mirrors the move, so leftMove true sends the description to -2 and the lore to +2.
	/// </summary>
	public void ShowDescription(bool leftMove, bool skipDelay = false, System.Action done = null) {
		descriptionHolder.gameObject.SetActive(true);
		descriptionHolder.transform.localPosition = Vector2.zero;
		float movedPosition = leftMove? -2 : 2;
		float delayDuration = skipDelay? 0 : showDelay;
		completeDescShow = done;
		descriptionMove = descriptionHolder.transform.DOLocalMoveX(movedPosition, showDuration).SetDelay(delayDuration).SetEase(Ease.OutQuad)
			.OnComplete(OnDescriptionShow);

		if(heroLore != null) {
			heroLore.gameObject.SetActive(true);
			heroLore.transform.localPosition = Vector2.zero;
			float heroLoreMovedPosition = -movedPosition;
			heroLore.transform.DOLocalMoveX(heroLoreMovedPosition, showDuration).SetDelay(delayDuration).SetEase(Ease.OutQuad);
		}
	}

	/// <summary>
	/// Jumps straight to the final x of ±2 with no tween, no completion callback and no lore panel.
	/// </summary>
	public void ShowDescriptionInmediate(bool leftMove) {
		descriptionHolder.gameObject.SetActive(true);
		descriptionHolder.transform.localPosition = leftMove? new Vector2(-2, 0) :  new Vector2(2, 0);
	}

	/// <summary>
	/// Clearing the callback after invoking it makes it fire at most once per ShowDescription call.
	/// </summary>
	private void OnDescriptionShow() {
		if(completeDescShow != null) {
			completeDescShow();
			completeDescShow = null;
		}
	}

	/// <summary>
	/// Kill without completion skips OnComplete, so a pending done callback is not invoked when the
	/// panel is hidden mid-slide.
	/// </summary>
	public void HideDescription() {
		descriptionHolder.gameObject.SetActive(false);
		if(heroLore != null) {
			heroLore.gameObject.SetActive(false);
		}
		if(descriptionMove != null) {
			descriptionMove.Kill();
		}
	}

	private System.Action completeDescShow;
	private Vector2 colliderSize;
	public GameObject heroLoreObject;
	protected GameObject heroLore;
	protected System.Action<GameObject> callback;
	protected System.Action<GameObject> downcallback;
	private Tweener descriptionMove;
	protected List<DefinedTrait> traitList;

	/// <summary>
	/// Enables the 2D collider and fills one of the two callback slots per call, so both tap-up and
	/// touch-down need separate calls. It also records the box size for ColliderBigSize.
	/// </summary>
	public void SetupCollider(System.Action<GameObject> callback, bool mouseDownCallback = false) {
		gameObject.GetComponent<Collider2D>().enabled = true;
		if(mouseDownCallback) {
			this.downcallback = callback;
		} else {
			this.callback = callback; 
		}
		colliderSize = gameObject.GetComponent<BoxCollider2D>().size;
	}

	/// <summary>
	/// true enlarges the box to 20×20 local units; false restores the size recorded by
	/// SetupCollider.
	/// </summary>
	public void ColliderBigSize(bool value) {
		if(value) {
			gameObject.GetComponent<BoxCollider2D>().size = new Vector2(20, 20);
		} else {
			gameObject.GetComponent<BoxCollider2D>().size = colliderSize;
		}
	}

	public void DisableCollider() {
		gameObject.GetComponent<Collider2D>().enabled = false;
	}

	/// <summary>
	/// Passes the card's own GameObject to the stored callback; the touch position is not used.
	/// </summary>
	private void OnTouchUpAsButton(Vector2 originalTouchPosition) {
		if(callback != null) {
			callback(gameObject);
		}
	}

	private void OnTouchDown(Vector2 originalTouchPosition) {
		if(downcallback != null) {
			downcallback(gameObject);
		}
	}

	/// <summary>
	/// Base order 10 gives: description 8; era icon and race background 9; full name, description,
	/// army and race texts 10; image 11; name background and mana 12; frame 13; health and attack
	/// frames and light 14; name, icon holder, health and attack texts 15; legion and trait icons
	/// 17; cost 19, which is on top.
	/// </summary>
	public virtual void SetSortingOrder(int sortOrder) {
		cardImage.sortingOrder = sortOrder + 1;
		cardFrame.sortingOrder = sortOrder + 3;
		if(cardNameBg != null) {
			cardNameBg.sortingOrder = sortOrder + 2;
		}

		SupportMethods.SetTextSortingOrder(sortOrder + 5, ref nameText);
		
		legionIcon.sortingOrder = sortOrder + 7;
		iconHolder.sortingOrder = sortOrder + 5;
		descriptionHolder.sortingOrder = sortOrder - 2;
		healthFrame.sortingOrder = sortOrder + 4;
		attackFrame.sortingOrder = sortOrder + 4;
		manaIcon.sortingOrder = sortOrder + 2;

		if(eraIcon != null) {
			eraIcon.sortingOrder = sortOrder - 1;
		}

		SupportMethods.SetTextSortingOrder(sortOrder, ref fullNameText);
		SupportMethods.SetTextSortingOrder(sortOrder, ref descText);

		SupportMethods.SetTextSortingOrder(sortOrder, ref armyText);
		SupportMethods.SetTextSortingOrder(sortOrder, ref raceText);
		raceTextBg.sortingOrder = sortOrder - 1;

		costText.sortingOrder = sortOrder + 9;
		healthText.sortingOrder = sortOrder + 5;
		attackText.sortingOrder = sortOrder + 5;
		cardLight.sortingOrder = sortOrder + 4;

		for(int i = 0; i < traitIcons.Length; i++) {
			traitIcons[i].sortingOrder = sortOrder + 7;
		}

		if(iconArmy != null) {
			iconArmy.gameObject.GetComponent<MeshRenderer>().sortingOrder = sortOrder;
		}
	}

	/// <summary>
	/// Applies the layer to this object and all its children, the description panel included.
	/// </summary>
	public virtual void SetSortingLayer(string layerName) {
		GameStaticData.SetSortingLayerRecursively(gameObject, layerName);
	}

	public virtual void SetDescSortingLayer(string layerName) {
		GameStaticData.SetSortingLayerRecursively(descriptionHolder.gameObject, layerName);
	}

	public virtual void SetLayer(int layerNumber) {
		GameStaticData.SetLayerRecursively(gameObject, layerNumber);
	}

	/// <summary>
	/// Sets alpha at once on the frame, name background, stat frames, image, mana, legion icon and
	/// the cost, name, attack and health texts; FadeCard tweens the same set over timeToFade
	/// seconds.
	/// </summary>
	public virtual void SetCardTransparency(float newAlpha) {
		SupportMethods.SetSpriteAlpha(cardFrame, newAlpha);
		SupportMethods.SetSpriteAlpha(cardNameBg, newAlpha);
		SupportMethods.SetSpriteAlpha(healthFrame, newAlpha);
		SupportMethods.SetSpriteAlpha(attackFrame, newAlpha);
		SupportMethods.SetSpriteAlpha(cardImage, newAlpha);
		SupportMethods.SetSpriteAlpha(manaIcon, newAlpha);
		SupportMethods.SetSpriteAlpha(legionIcon, newAlpha);
		SupportMethods.SetTextAlpha(costText, newAlpha);
		SupportMethods.SetTextAlpha(nameText, newAlpha);
		SupportMethods.SetTextAlpha(attackText, newAlpha);
		SupportMethods.SetTextAlpha(healthText, newAlpha);
	}

	public virtual void FadeCard(float newAlpha, float timeToFade) {
		cardFrame.DOFade(newAlpha, timeToFade);
		cardNameBg.DOFade(newAlpha, timeToFade);
		healthFrame.DOFade(newAlpha, timeToFade);
		attackFrame.DOFade(newAlpha, timeToFade);
		cardImage.DOFade(newAlpha, timeToFade);
		manaIcon.DOFade(newAlpha, timeToFade);
		legionIcon.DOFade(newAlpha, timeToFade);
		costText.DOFade(newAlpha, timeToFade);
		nameText.DOFade(newAlpha, timeToFade);
		attackText.DOFade(newAlpha, timeToFade);
		healthText.DOFade(newAlpha, timeToFade);
	}

	/// <summary>
	/// Builds the localized owned message, then "+N" with an inline Gems sprite: coins 50 gives a
	/// second line of "+50 &lt;sprite name=Gems&gt;". origPosition also starts the coroutine that
	/// repositions the text.
	/// </summary>
	public void SetGemsChange(int coins, bool origPosition) {
		changedAmountText.gameObject.SetActive(true);
		changedAmountText.text = I2.Loc.LocalizationManager.GetTranslation("MainMenu/General/AlreadyOwned") + "\n+" + coins.ToString() + " <sprite name=Gems>";
		if(origPosition) {
			StartCoroutine(SetChangedAmountTextUp());
		}
	}
	/// <summary>
	/// Waits until the end of the frame, then sets only the local y to -1.11 and keeps x and z.
	/// </summary>
	private IEnumerator SetChangedAmountTextUp() {
		yield return new WaitForEndOfFrame();
		changedAmountText.gameObject.GetComponent<RectTransform>().localPosition = new Vector3(changedAmountText.gameObject.GetComponent<RectTransform>().localPosition.x, -1.11f, changedAmountText.gameObject.GetComponent<RectTransform>().localPosition.z);
	}

	public int GetRarity() {
		return cardRarity;
	}
}
